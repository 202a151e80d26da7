/*
 * Wraps one NoteModel and routes every edit through setters that change one model field and then
 * call NotifyModelChanged, which raises OnModelChanged with the model. EditNote snapshots the
 * model before handing the controller to the UI. From then on, each notification compares the
 * model with that snapshot: it stamps LastModificationDate with the current time only when the
 * tracked data differ, and otherwise restores the snapshot's date. CopyModel swaps in a copy of
 * another model, and NotifyDelete only raises OnDelete.
 */
using System;
using UnityEngine;
using LORREDOR.UI.Interface;
using LORREDOR.Utils;

namespace LORREDOR.Displayer.Note
{
    [System.Serializable]
	public class NoteController
	{
		/// <summary>
		/// Replaced by CopyModel, so code holding an earlier Model reference stops seeing later
		/// edits.
		/// </summary>
		NoteModel m_noteModel;

		/// <summary>
		/// Stays null until EditNote runs; before that, notifications leave the modification date
		/// untouched.
		/// </summary>
		NoteModel		m_noteModelBeforeEdit;

		#region Properties
		
		public NoteModel Model
		{
			get
            {
				return m_noteModel;
			}
		}

        #endregion

        #region Events

        public event Action<NoteModel> OnModelChanged;
		public event Action OnDelete;

		#endregion

		#region Constructors

		public NoteController(NoteModel noteModel)
		{
			m_noteModel = noteModel;
		}

		#endregion

		#region Public interface

		public void EditNote(Action deleteAction)
        {
			// The snapshot is a copy, not the same object, so later edits to m_noteModel cannot
			// alter it.
			m_noteModelBeforeEdit = new NoteModel(m_noteModel);

			UIMainController.Instance.SetEditedNote(this, deleteAction, true);
		}

		void NotifyModelChanged()
        {
			if (m_noteModelBeforeEdit != null)
            {
				// Example: pin then unpin within one edit. The second notification finds no
				// difference from the snapshot and puts the original date back.
				if (m_noteModel.DoDataDifferFrom(m_noteModelBeforeEdit))
                {
					m_noteModel.LastModificationDate = MiscUtils.CurrentTimeToUnixTimestamp();
				}
				else
				{
					m_noteModel.LastModificationDate = m_noteModelBeforeEdit.LastModificationDate;
				}
			}

			if (OnModelChanged != null)
            {
				OnModelChanged(m_noteModel);
            }
        }

		/// <summary>
		/// Copies rather than aliasing, so the caller's model stays independent; the copy still
		/// shares the parent node reference.
		/// </summary>
		public void CopyModel(NoteModel noteModel)
        {
			m_noteModel = new NoteModel(noteModel);

			NotifyModelChanged();
        }

		public void NotifyDelete()
        {
			if (OnDelete != null)
            {
				OnDelete();
            }
        }

		/// <summary>
		/// The model's ParentNode setter also rebuilds the content list when it is shown.
		/// </summary>
		public void SetParentNode(Node node)
		{
			m_noteModel.ParentNode = node;
            NotifyModelChanged();
		}

		public void SetTextSize(Size textSize)
		{
			m_noteModel.TextSize = textSize;
            NotifyModelChanged();
		}

		public void SetThumbnailSize(Size thumbnailSize)
		{
			m_noteModel.ThumbnailSize = thumbnailSize;
            NotifyModelChanged();
        }

		public void SetMiminized(bool isMinimized)
		{
			m_noteModel.IsMinimized = isMinimized;
            NotifyModelChanged();
        }

		public void SetPinned(bool isPinned)
		{
			m_noteModel.IsPinned = isPinned;
			NotifyModelChanged();
		}

		public void SetBackgroundColor(Color backgroundColor)
		{
			m_noteModel.BackgroundColor = backgroundColor;
			NotifyModelChanged();
		}

		public void SetBackgroundStyle(BackgroundStyle backgroundStyle)
		{
			m_noteModel.BackgroundStyle = backgroundStyle;
			NotifyModelChanged();
		}

		public void SetFontColor(Color fontColor)
		{
			m_noteModel.FontColor = fontColor;
            NotifyModelChanged();
        }

		public void ShowItemLabel(bool show)
        {
			m_noteModel.ShowLabel = show;
			NotifyModelChanged();
        }

		public void ShowItemName(bool show)
        {
			m_noteModel.ShowItemName = show;
			NotifyModelChanged();
        }

		public void ShowItemCode(bool show)
        {
			m_noteModel.ShowItemCode = show;
			NotifyModelChanged();
        }

		public void ShowItemThumbnail(bool show)
        {
			m_noteModel.ShowItemThumbnail = show;
			NotifyModelChanged();
        }

        /// <summary>
        /// The model's ShowContentList setter rebuilds or drops the content list before listeners
        /// are notified.
        /// </summary>
        public void ShowContentList(bool show)
		{
			m_noteModel.ShowContentList = show;
            NotifyModelChanged();
        }

		public void ShowComment(bool show)
		{
			m_noteModel.ShowComment = show;
			NotifyModelChanged();
		}

		public void ShowWebLink(bool show)
		{
			m_noteModel.ShowWebLink = show;
			NotifyModelChanged();
		}

		public void SetComment(string comment)
		{
			m_noteModel.Comment = comment;
            NotifyModelChanged();
		}

		public void SetWebLink(string webLink)
        {
			m_noteModel.WebLink = webLink;
			NotifyModelChanged();
		}

		/// <summary>
		/// The screen offset is not compared by DoDataDifferFrom, so moving a note alone never
		/// stamps a new modification date.
		/// </summary>
		public void SetScreenPositionOffset(Vector2 screenPositionOffset)
        {
			m_noteModel.ScreenPositionOffset = screenPositionOffset;
			NotifyModelChanged();
		}

        #endregion
    }
}
