/*
 * A bindable comment holding its id, a record id, text, author and creation time. Each setter
 * stores the value and raises a change notification only when it differs. OperjMapperExtensions
 * copies all five fields to and from OperjRecordCommentDto.
 */
using System;
using System.ComponentModel;
using Caliburn.Micro;

namespace Belbeno.Oik.Modules.Documents.Models
{
    public class OperjRecordComment : PropertyChangedBase
    {
        private Guid _id;
        private Guid _recordId;
        private string _commentText = string.Empty;
        private string _operator = string.Empty;
        private DateTime _createdAt;
        
        public Guid Id
        {
            get => _id;
            set
            {
                if (_id == value)
                    return;
                _id = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Id)));
            }
        }
        
        /// <summary>
        /// Carried through the mapping as stored; nothing in this class checks it against a
        /// record's Id.
        /// </summary>
        public Guid RecordId
        {
            get => _recordId;
            set
            {
                if (_recordId == value)
                    return;
                _recordId = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(RecordId)));
            }
        }
        
        public string CommentText
        {
            get => _commentText;
            set
            {
                if (_commentText == value)
                    return;
                _commentText = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CommentText)));
            }
        }
        
        public string Operator
        {
            get => _operator;
            set
            {
                if (_operator == value)
                    return;
                _operator = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(Operator)));
            }
        }
        
        public DateTime CreatedAt
        {
            get => _createdAt;
            set
            {
                // DateTime equality compares ticks only, so a value with the same ticks but a
                // different Kind counts as unchanged and raises nothing.
                if (_createdAt == value)
                    return;
                _createdAt = value;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CreatedAt)));
            }
        }
    }
}
