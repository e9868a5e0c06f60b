/*
 * Represents one stored file record for viewing and editing. Name and OrderIx live in a private
 * struct that can be snapshotted and put back; the other properties are plain auto-properties
 * outside that snapshot. SaveToBackup copies the struct, and RestoreFromBackup swaps the copy back
 * and calls Refresh. So only edits to those two fields can be undone.
 */
using Caliburn.Micro;
using System;
using System.ComponentModel.DataAnnotations;

namespace AppBaseNs.DataPresentation
{
    public class DbFile : EditableModel
    {
        private EditableData _data;
        private EditableData _backupData;

        public int ContentType { get; set; }

        [Display(Name = "ИД")]
        public Guid Id { get; set; }

        [Display(Name = "Наименование")]
        public string Name
        {
            get { return _data.Name; }

            set { SetPropertyValue(ref _data.Name, value, "Name"); }
        }

        [Display(Name = "Владелец")]
        public int OwnerId { get; set; }

        [Display(Name = "Порядок сортировки")]
        public int OrderIx
        {
            get { return _data.OrderIx; }

            set { SetPropertyValue(ref _data.OrderIx, value, "OrderIx"); }
        }

        [Display(Name = "Статус")]
        public bool IsLocked { get; set; }


        public string XmlContent { get; set; }


        public string Json1 { get; set; }

        public override void SaveToBackup()
        {
            // EditableData is a struct, so this assignment copies both fields. Later setter calls
            // change only _data. If nothing was saved first, a restore brings back the default
            // struct, with a null Name and an OrderIx of 0.
            _backupData = _data;
        }

        public override void RestoreFromBackup()
        {
            _data = _backupData;
            // The swap replaces the fields without going through the Name and OrderIx setters, so
            // Refresh follows it.
            Refresh();
        }

        /// <summary>
        /// Copies only the two snapshot fields through their setters. Id, OwnerId, IsLocked,
        /// ContentType, XmlContent and Json1 are left unchanged.
        /// </summary>
        public void WriteEditableData(DbFile sample)
        {
            Name = sample.Name;

            OrderIx = sample.OrderIx;
        }

        #region Nested type: EditableData

        private struct EditableData
        {
            internal string Name;
            internal int OrderIx;
        }
        #endregion
    }
}
