/*
 * Holds the comments tab for one record, created as a separate instance for each import. When the
 * view loads, it keeps the view and replaces the record's comment list with the rows read from the
 * database. ToggleAdd shows or hides the input box. AddComment saves the comment, puts it at the
 * top of the list, writes a "comment_add" audit entry and clears the box. All changes go to
 * Record.Comments, so any other code holding the same record sees them too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Windows.Input;
using AppBaseNs;
using Caliburn.Micro;
using AppBaseNs.DataServices;
using AppBaseNs.Interfaces;
using AppBaseNs.ShellServices;
using Belbeno.Oik.Modules.Documents.Interfaces;
using Belbeno.Oik.Modules.Documents.Models;
using Belbeno.Oik.Modules.Documents.Util;
using Tin.Core.Commands;

namespace Belbeno.Oik.Modules.Documents.Documents.Operj
{
	[PartCreationPolicy(CreationPolicy.NonShared)]
	[Export(typeof(IOperjRecordComments))]
	public class OperjRecordCommentsViewModel : Document, IOperjRecordComments
	{
		private readonly IInfrastructure _infr;
		private readonly DbService _dbService;
		private IOperjRecordCommentsView _view;

		public OperjRecordCommentsViewModel(IInfrastructure infr, DbService dbService, OperjRecord record)
		{
			_infr = infr;
			_dbService = dbService;
			Record = record;
			DisplayName = $"Комментарии к записи от {record.CreatedTime:dd.MM.yyyy HH:mm}";

			ToggleAddCommand = new RelayCommand(_ => ToggleAdd());
			AddCommentCommand = new RelayCommand(_ => AddComment());
		}

		public OperjRecord Record { get; }

		/// <summary>
		/// Not a copy: loading and adding comments here change the record's own collection.
		/// </summary>
		public IObservableCollection<OperjRecordComment> Comments => Record.Comments;

		public ICommand ToggleAddCommand { get; }

		public ICommand AddCommentCommand { get; }

		private string newCommentText;

		public string NewCommentText
		{
			get => newCommentText;
			set
			{
				if (string.Equals(newCommentText, value, StringComparison.Ordinal))
				{
					return;
				}

				newCommentText = value;
				// CanAddComment is computed from NewCommentText, so bindings on it must be told to
				// re-read it whenever the text changes.
				NotifyOfPropertyChange(() => CanAddComment);
				NotifyOfPropertyChange(() => NewCommentText);
			}
		}

		private bool isAddVisible;

		public bool IsAddVisible
		{
			get => isAddVisible;
			set
			{
				if (isAddVisible == value)
				{
					return;
				}

				isAddVisible = value;
				NotifyOfPropertyChange(() => IsAddVisible);
			}
		}

		public bool CanAddComment => !string.IsNullOrWhiteSpace(NewCommentText);

		protected override void OnViewLoaded(object view)
		{
			base.OnViewLoaded(view);

			// If the view does not implement the interface, _view stays null and every focus
			// request is skipped through ?. calls.
			_view = view as IOperjRecordCommentsView;

			LoadComments();
		}

		private void ToggleAdd()
		{
			IsAddVisible = !IsAddVisible;
			if (IsAddVisible)
			{
				_view?.SetFocusToNewCommentBox();
			}
		}

		/// <summary>
		/// async void, so every failure must be caught here. Clear runs only after the query
		/// succeeds, so a failed load leaves the current list in place and shows a toast.
		/// </summary>
		private async void LoadComments()
		{
			try
			{
				IReadOnlyCollection<OperjRecordCommentDto> dtos = await _dbService.GetOperjSelectedRecordsComments(new List<Guid> { Record.Id });
				Record.Comments.Clear();
				foreach (OperjRecordCommentDto dto in dtos)
				{
					Record.Comments.Add(dto.MapToEntity());
				}
			}
			catch (Exception ex)
			{
				ShowToastError($"Ошибка загрузки комментариев: {ex.Message}");
			}
		}

		public async void AddComment()
		{
			// The RelayCommand is built without a can-execute check, so empty or whitespace-only
			// text is rejected here.
			if (!CanAddComment)
			{
				return;
			}

			try
			{
				// The trimmed text is the value that is stored, shown and audited.
				string text = NewCommentText.Trim();
				string currentUser = _infr.UserService.GetName();
				Guid id = await _dbService.AddOperjComment(Record.Id, text, currentUser);

				// Index 0 puts the new comment first. CreatedAt comes from the local clock, not
				// from the database.
				Record.Comments.Insert(0, new OperjRecordComment
				{
					Id = id,
					RecordId = Record.Id,
					CommentText = text,
					Operator = currentUser,
					CreatedAt = DateTime.Now,
				});

				// The text starts with the same prefix that OperjAuditEntry.FormatCommentBody
				// removes, so the history's ChangesText shows only the comment body.
				await OperjAudit.AddOrWarn(_dbService, OperjAuditEntity.Comment, Record.Id, "comment_add", null, null,
						$"Добавлен комментарий: {text}", currentUser, ShowToastError);

				// This runs only after both awaits succeed. If either throws, the typed text stays
				// in the box so it can be sent again.
				NewCommentText = string.Empty;
				_view?.SetFocusToNewCommentBox();
			}
			catch (Exception ex)
			{
				ShowToastError($"Ошибка добавления комментария: {ex.Message}");
			}
		}

		public void Close()
		{
			TryClose(true);
		}
	}
}
