/*
 * Keeps an observable list of viewport view models and a parallel list of image-set ids indexed by
 * pane position, with Guid.Empty marking an empty pane. The pane count comes from
 * NumberOfViewports (0 gives one pane, n gives 2n), and its setter trims or pads both lists.
 * AddImageSet, thumbnail drops, SetImageSetOnViewport and ClearViewport record an id at a
 * position. Changing what a pane shows never alters the existing viewport:
 * CreateNewAndRemoveOldViewport builds a fresh one through the replaceable static factories,
 * copies the old pane's display settings, tears the old one down and swaps the new one in at the
 * same index. Each path that adds a viewport also subscribes ViewportOnPropertyChanged, which
 * keeps at most one viewport focused.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using ZalnoVex.AnalysisApplication.ApplicationModulesInterface;
using ZalnoVex.AnalysisApplication.Helpers;
using ZalnoVex.AnalysisApplication.ImageSet;
using ZalnoVex.AnalysisApplication.Localization;
using ZalnoVex.AnalysisApplication.Messaging;
using ZalnoVex.AnalysisApplication.MVVM;
using ZalnoVex.AnalysisApplication.UISnapshotTools;
using System.Collections.ObjectModel;

namespace ZalnoVex.AnalysisApplication.Viewing
{
	public class ViewingViewModel : SnapshotContainer, IViewingViewModel
	{
		public ViewingViewModel(string manufacturerName, string manufacturerVersion)
		{
			Viewports = new ObservableCollection<IViewportViewModel>();
			// m_ImageSets is still null here, so this first empty viewport is created without an
			// examination id.
			var viewport = CreateViewport(Guid.Empty);
			Viewports.Add(viewport);
			viewport.PropertyChanged += ViewportOnPropertyChanged;
			m_ImageSets = new List<Guid>();
			m_ManufacturerName = manufacturerName;
			m_ManufacturerVersion = manufacturerVersion;
			DefaultFixedOverlayEnabled = false;
		}

		public void StopAllAnimations()
		{
			if (Viewports == null)
			{
				return;
			}

			// The null-conditional skips null entries, which can briefly exist while a slot is
			// being replaced.
			foreach (var viewport in Viewports)
			{
				((ViewportViewModel)viewport)?.StopAnimation();
			}
		}

		public void AddImageSet(Guid imageSetId, bool addToFirstViewportOnly)
		{
			if (m_ImageSets == null)
			{
				m_ImageSets = new List<Guid>();
			}

			// Pane count for the current layout: NumberOfViewports 0 gives 1 pane, 1 gives 2 and 2
			// gives 4.
			var numEmptyViewportToFill = NumberOfViewports == 0 ? 1 : NumberOfViewports * 2;

			// Position of the first empty slot in the recorded ids, or -1 when there is none.
			var index = -1;
			if (m_ImageSets.Count > 0)
			{
				for (var i = 0; i < m_ImageSets.Count; i++)
				{
					if (Guid.Empty == m_ImageSets[i])
					{
						index = i;
						break;
					}
				}
			}

			// On an empty list the id is stored first, so the full-list check below can match
			// straight away. In the one-pane layout this both records the id and replaces the
			// first viewport with it; with more panes the id is then recorded once and no more.
			if (m_ImageSets.Count == 0)
			{
				m_ImageSets.Add(imageSetId);
				if (numEmptyViewportToFill > 1)
				{
					return;
				}
			}
			// Example with two panes: the first call stores [a] and returns; a second call appends
			// to give [a,b]; a third call finds the list full with no gap and rebuilds viewport 0
			// for the new id.
			if (m_ImageSets.Count == numEmptyViewportToFill &&
			    m_ImageSets.Count > 0 &&
				index < 0)
			{
				CreateNewAndRemoveOldViewport(imageSetId, 0);
				return;
			}

			// An empty slot is reused before the list is allowed to grow past it.
			if (index >= 0)
			{
				m_ImageSets[index] = imageSetId;
				return;
			}

			// Appending only records the id; a viewport for it is created later when
			// NumberOfViewports grows into that position.
			m_ImageSets.Add(imageSetId);
		}

		/// <summary>
		/// The old viewport's active state, border and configured control visibilities carry over,
		/// so only the shown content changes. The old one is torn down without being taken out of
		/// the list, and its slot is then overwritten, so the list length stays the same.
		/// </summary>
		private void CreateNewAndRemoveOldViewport(Guid imageSetId, int index)
		{
			var newVp = CreateViewport(imageSetId);

			if (Viewports[index] != null)
			{
				var viewport = (ViewportViewModel)Viewports[index];
				newVp.IsActive = viewport.IsActive;

				newVp.BorderVisible = viewport.BorderVisible;
				newVp.ConfiguredContextMenuVisibility = viewport.ConfiguredContextMenuVisibility;
				newVp.ConfiguredNavigationControlsVisibility = viewport.ConfiguredNavigationControlsVisibility;
				newVp.ConfiguredSpaceControlsVisibility = viewport.ConfiguredSpaceControlsVisibility;
				newVp.ConfiguredSpaceSliderVisibility = viewport.ConfiguredSpaceSliderVisibility;
				newVp.ConfiguredTimeControlsVisibility = viewport.ConfiguredTimeControlsVisibility;
				newVp.ConfiguredTimeSliderVisibility = viewport.ConfiguredTimeSliderVisibility;

				RemoveViewport(viewport, false);

				Viewports[index] = null;
			}
			Viewports[index] = newVp;

			newVp.PropertyChanged += ViewportOnPropertyChanged;

			// ViewportAdded is raised only here, not when the pane count grows or when an empty
			// fallback viewport is added.
			ViewportAdded?.Invoke(newVp);
		}


		public void RemoveImageSet(Guid imageSetId, bool forceRemove = false)
		{
			if (m_ImageSets != null)
			{
				if (Viewports.Count > 0)
				{
					// ToList takes a snapshot first, because RemoveViewport takes items out of
					// Viewports while the loop runs.
					foreach (var vp in Viewports.Where(vp => vp != null && ((ViewportViewModel)vp).ImageSetId == imageSetId).ToList())
					{
						if (vp != null) RemoveViewport((ViewportViewModel)vp, true, forceRemove);
					}
				}

				if (m_ImageSets.Contains(imageSetId))
				{
					// Entries are removed rather than set to Guid.Empty, so any later ids move
					// down one position.
					m_ImageSets.RemoveAll(imageset => imageset.Equals(imageSetId));
				}
			}
		}

		public delegate void RemovingViewportDelegate(IViewportViewModel viewport);

		/// <summary>
		/// Raised before any teardown, while the viewport still holds its image set and its
		/// subscriptions.
		/// </summary>
		public event RemovingViewportDelegate RemovingViewport;

		public delegate void AddedViewportDelegate(IViewportViewModel viewport);

		public event AddedViewportDelegate ViewportAdded;

        private void RemoveViewport(IViewportViewModel viewportViewModel, bool removeFromViewportList, bool forceRemoval = false)
        {
            RemovingViewport?.Invoke(viewportViewModel);

            // Excludes the viewport itself. When several viewports showing the same set are
            // removed one by one, each earlier one still sees the others and leaves loading
            // running; only the last one stops it.
            var hasOtherVWPWithSameImageSetId = viewportViewModel.ImageSetId != Guid.Empty &&
                                                Viewports.FirstOrDefault(v => ((ViewportViewModel) v).ImageSetId != Guid.Empty 
                                                                              && ((ViewportViewModel) v).ImageSetId == viewportViewModel.ImageSetId
                                                                              && v != viewportViewModel) != null;
			
            viewportViewModel.StopAnimation();

            var vp = (ViewportViewModel) viewportViewModel;

			if (!hasOtherVWPWithSameImageSetId && !vp.IsEmpty)
			{
				vp.StopLoading();
			}

			vp.ClearViewportEvent -= ClearViewportEventHandler;
			vp.ThumbnailDroppedEvent -= ThumbnailDroppedEventHandler;
			// Removing a handler that was never added does nothing, so this is harmless for empty
			// viewports, which never subscribe ClearViewportEvent.
			vp.PropertyChanged -= ViewportOnPropertyChanged;

            vp.Clear(forceRemoval);

            if (removeFromViewportList)
            {
                Viewports.Remove(viewportViewModel);
            }
            // Keeps at least one viewport in the list, so removing the last pane leaves an empty
            // one behind.
            if (Viewports.Count == 0)
            {
                AddEmptyViewport();
            }
        }

		/// <summary>
		/// The caller must subscribe ViewportOnPropertyChanged itself. Only viewports with an image
		/// set get ClearViewportEvent and snapshot events.
		/// </summary>
		private ViewportViewModel CreateViewport(Guid imageSetId)
		{
			ViewportViewModel viewportViewModel;

			if (imageSetId != Guid.Empty)
			{
				viewportViewModel = InstantiateViewportViewModelByImageSetIdOperation(imageSetId);

				viewportViewModel.ThumbnailDroppedEvent += ThumbnailDroppedEventHandler;
			    viewportViewModel.ClearViewportEvent += ClearViewportEventHandler;

			    SetViewModelSnapshotEvents(viewportViewModel);
			}
			else
			{
				string examinationId = null;
				if (m_ImageSets != null)
				{
					// An empty viewport takes the examination of the first non-empty recorded
					// image set, or null when none is recorded.
					foreach (var listedImageSetId in m_ImageSets)
					{
						if (listedImageSetId != Guid.Empty)
						{
							var imageSet = ImageSetManager.Instance.GetImageSet(listedImageSetId, false);

							examinationId = imageSet.ExaminationID;
							break;
						}
					}
				}

				viewportViewModel = InstantiateViewportViewModelByExaminationIdOperation(examinationId);

				viewportViewModel.ThumbnailDroppedEvent += ThumbnailDroppedEventHandler;

				viewportViewModel.SetInitialFrame(imageSetId);
			}

			viewportViewModel.ManufacturerName = m_ManufacturerName;
			viewportViewModel.ManufacturerVersion = m_ManufacturerVersion;
			return viewportViewModel;
		}

		private void ThumbnailDroppedEventHandler(object sender, ThumbnailDroppedEventArgs eventArgs)
		{
			var viewport = eventArgs.Viewport;
			var imageSets = eventArgs.ImageSets;
			if (Viewports == null)
			{
			    return;
			}

			var index = Viewports.IndexOf(viewport);
			var firstImageSet = imageSets.FirstOrDefault();
			if (index >= 0)
			{
				// A drop onto a pane that already shows a set is ignored when it is the same set,
				// or when the user declines to interrupt loading.
				if (viewport != null && viewport.ImageSetId != Guid.Empty && !CheckValidImageSetForViewport(viewport.ImageSetId, firstImageSet.ImageSetID))
				{
					return;
				}

				if (m_ImageSets.Count <= index)
				{
					// Pads with Guid.Empty up to the target position. For example, [a] with index
					// 3 becomes [a,E,E,x].
					for (var i = 0; i <= index; i++)
					{
						if (i == index)
						{
							m_ImageSets.Add(firstImageSet.ImageSetID);
						}
						else if (m_ImageSets.Count - 1 < i)
						{
							m_ImageSets.Add(Guid.Empty);
						}
						
					}
				}
				else
				{
					m_ImageSets[index] = firstImageSet.ImageSetID;	
				}

				CreateNewAndRemoveOldViewport(firstImageSet.ImageSetID, index);
			}
		}

		/// <summary>
		/// Truncates the recorded ids to the given length and leaves a shorter list unchanged.
		/// </summary>
		private void UpdateImagesets(int numberOfViewports)
		{
			if (m_ImageSets.Count < numberOfViewports)
			{
				return;
			}

			m_ImageSets.RemoveRange(numberOfViewports, m_ImageSets.Count - numberOfViewports);
		}

		public bool CheckValidImageSetForViewport(Guid imageSetIdToReplace, Guid imageSetId)
		{
			var imageSetViewport = ImageSetManager.Instance.GetImageSet(imageSetIdToReplace, false);
			var imageSetDropped = ImageSetManager.Instance.GetImageSet(imageSetId, false);
			// If either set is unknown to the manager, the drop is allowed.
			if (imageSetViewport == null || imageSetDropped == null)
			{
				return true;
			}

			if (imageSetIdToReplace == imageSetId)
			{
				return false;
			}

			if (imageSetViewport.IsLoading)
			{
				// Stays on the loading set unless the user confirms.
				if (!MessageManager.Confirm(NlsId.Viewing_ConfirmContinueLoading))
				{
					return false;
				}
			}

			return true;
		}


	    /// <summary>
	    /// Same recording and replacement as a thumbnail drop, but without the validity check. A
	    /// null viewport or an empty id is ignored.
	    /// </summary>
	    public void SetImageSetOnViewport(ViewportViewModel viewport, Guid imageSetId)
		{
			if (Viewports == null)
			{
				return;
			}

			var index = Viewports.IndexOf(viewport);
			if (index >= 0)
			{
				if (viewport == null || imageSetId == Guid.Empty)
				{
					return;
				}

				if (m_ImageSets.Count <= index)
				{
					for (var i = 0; i <= index; i++)
					{
						if (i == index)
						{
							m_ImageSets.Add(imageSetId);
						}
						else if (m_ImageSets.Count - 1 < i)
						{
							m_ImageSets.Add(Guid.Empty);
						}
					}
				}
				else
				{
					m_ImageSets[index] = imageSetId;
				}

				CreateNewAndRemoveOldViewport(imageSetId, index);
			}
		}

		public ViewportViewModel GetViewportViewModel(int index)
		{
			// Returns null for an out-of-range index or an entry that is not a ViewportViewModel.
			return Viewports != null && Viewports.Count > index && index >= 0 ? Viewports[index] as ViewportViewModel : null;
		}

		/// <summary>
		/// With the default false this does nothing. With true it clears each viewport in place,
		/// leaving both lists and their lengths unchanged.
		/// </summary>
		public void DeselectViewmodel(bool clearViewports = false)
		{
			foreach (var viewport in Viewports)
			{
				if (viewport != null)
				{
					if (clearViewports)
					{
						viewport.Clear(false);
					}
				}
			}
		}

		public void Clear()
		{
			DeselectViewmodel(true);
		}

		public delegate ViewportViewModel InstantiateViewportViewModelByImageSetIdDelegate(Guid imageSetId);

		/// <summary>
		/// Default factories construct ViewportViewModel directly. The public setters below ignore
		/// null, so a factory is always available.
		/// </summary>
		private static InstantiateViewportViewModelByImageSetIdDelegate m_InstantiateViewportViewModelByImageSetIdOperation = imageSetId => new ViewportViewModel(imageSetId);

		public delegate ViewportViewModel InstantiateViewportViewModelByExaminationIdDelegate(string examinationId);

		private static InstantiateViewportViewModelByExaminationIdDelegate m_InstantiateViewportViewModelByExaminationIdOperation = examinationId => new ViewportViewModel(examinationId);
		public string ManufacturerName
		{
			set
			{
				m_ManufacturerName = value;
				// New viewports get the stored value in CreateViewport, so this only needs to
				// update the existing ones.
				foreach(var viewport in Viewports)
				{
					((ViewportViewModel)viewport).ManufacturerName = m_ManufacturerName;
				}
			}
		}

		public string ManufacturerVersion
		{
			set
			{
				m_ManufacturerVersion = value;
				foreach (var viewport in Viewports)
				{
					((ViewportViewModel)viewport).ManufacturerVersion = m_ManufacturerVersion;
				}
			}
		}

		public bool DefaultFixedOverlayEnabled { get; set; }

		public LocalizedString Title { get; private set; }

		public override void ClearAllEventHandlers()
		{
			base.ClearAllEventHandlers();
			if (RemovingViewport != null)
			{
				// Detaches each subscriber of RemovingViewport and ViewportAdded one at a time.
				foreach (var @delegate in RemovingViewport.GetInvocationList())
				{
					RemovingViewport -= (RemovingViewportDelegate)@delegate;
				}
			}

			if (ViewportAdded != null)
			{
				foreach (var @delegate in ViewportAdded.GetInvocationList())
				{
					ViewportAdded -= (AddedViewportDelegate)@delegate;
				}
			}
		}

		public event EventHandler ClearViewportEvent;

		public void ClearViewport(ViewportViewModel viewportViewModel)
		{
			// Expects m_ImageSets to already have an entry at this viewport's position.
			var index = Viewports.IndexOf(viewportViewModel);
			if (index >= 0)
			{
			    ClearViewportEvent?.Invoke(viewportViewModel, null);
			    m_ImageSets[index] = Guid.Empty;
				CreateNewAndRemoveOldViewport(Guid.Empty, index);
			}
		}

		private void AddEmptyViewport()
		{
			var viewport = CreateViewport(Guid.Empty);
			viewport.PropertyChanged += ViewportOnPropertyChanged;
			Viewports.Add(viewport);
		}

		private void ClearViewportEventHandler(object sender, EventArgs args)
		{
			if (sender != null)
			{
				var viewport = (ViewportViewModel)sender;
				ClearViewport(viewport);
			}
		}

		private void ViewportOnPropertyChanged(object sender, PropertyChangedEventArgs propertyChangedEventArgs)
		{
			// Only a change to focused acts. Unfocusing the others raises changes with false,
			// which this handler ignores, so it does not recurse.
			if (propertyChangedEventArgs.PropertyName == nameof(ViewportViewModel.IsViewportFocused) && (sender as ViewportViewModel).IsViewportFocused)
			{
				foreach (var viewport in Viewports)
				{
					if (viewport != sender)
					{
						((ViewportViewModel)viewport).IsViewportFocused = false;
					}
				}
			}
		}

		/// <summary>
		/// Ids per pane position, matched to Viewports by index. It can be longer than Viewports,
		/// because AddImageSet appends ids before panes exist to show them.
		/// </summary>
		private List<Guid> m_ImageSets;
		/// <summary>
		/// Layout setting, not the viewport count; see NumberOfViewports for the mapping.
		/// </summary>
		private int m_NumberOfViewports;
	    private string m_ManufacturerName;
        private string m_ManufacturerVersion;
		public object Tag
		{
			get
			{
				return m_Tag;
			}
			set
			{
				// Values are compared by reference, so an equal value in a new boxed object is
				// still pushed to every viewport.
				if (value != m_Tag)
				{
					m_Tag = value;
					Viewports?.ForEachDo(x => x.Tag = value);
					
				}
			}
		}

		private object m_Tag;

		public ObservableCollection<IViewportViewModel> Viewports { get; }

		public int NumberOfViewports
		{
			get
			{
				return m_NumberOfViewports;
			}

			set
			{
				// Negative values are ignored and change nothing.
				if (value < 0)
				{
					return;
				}

				if (m_NumberOfViewports > value && value >= 0)
				{
					// Shrinking first trims the recorded ids to the new pane count.
					UpdateImagesets(value == 0 ? 1 : value * 2);
				}
				m_NumberOfViewports = value;
				var num = m_NumberOfViewports == 0 ? 1 : m_NumberOfViewports * 2;
				if (Viewports.Count > num)
				{
				    // OrderBy puts panes with an image set first (false sorts before true) and
				    // keeps their order, so empty panes are removed before filled ones. For
				    // example, [a,E,b,E] shrinking to two panes keeps [a,b].
				    var viewportsToRemove = Viewports.ToList()
				                                     .OrderBy(k => k.ImageSetId == Guid.Empty)
				                                     .ToList()
				                                     .Skip(num)
				                                     .ToList();

					foreach (var v in viewportsToRemove)
					{
						RemoveViewport(v, true);
					}
				}
				if (Viewports.Count < num)
				{
					// i is one-based here, so i-1 is the new pane's position. For example, with
					// two panes, [a,b,c] recorded and a change to four panes, position 2 shows c
					// and position 3 is empty.
					for (var i = Viewports.Count + 1; i <= num; i++)
					{
						ViewportViewModel vp;
						if (m_ImageSets.Count > (i - 1))
						{
							vp = CreateViewport(m_ImageSets[(i - 1)]);
							Viewports.Add(vp);
							vp.PropertyChanged += ViewportOnPropertyChanged;
						}
						else
						{
							vp = CreateViewport(Guid.Empty);
							Viewports.Add(vp);
							vp.PropertyChanged += ViewportOnPropertyChanged;
						}
					}
				}
				// Raised even when the collection itself is unchanged, so bindings on the layout
				// refresh.
				RaisePropertyChanged(nameof(Viewports));
				RaisePropertyChanged(nameof(NumberOfViewportColumns));
				RaisePropertyChanged(nameof(NumberOfViewports));
			}
		}

		public int NumberOfViewportColumns
		{
			get
			{
				// One column for the single-pane layout and two columns for any non-zero setting.
				return NumberOfViewports == 0 ? 1 : 2;
			}
		}

		public static InstantiateViewportViewModelByImageSetIdDelegate InstantiateViewportViewModelByImageSetIdOperation
		{
			get
			{
				return m_InstantiateViewportViewModelByImageSetIdOperation;
			}
			set
			{
				if (value != null)
				{
					m_InstantiateViewportViewModelByImageSetIdOperation = value;
				}
			}
		}

		public static InstantiateViewportViewModelByExaminationIdDelegate InstantiateViewportViewModelByExaminationIdOperation
		{
			get
			{
				return m_InstantiateViewportViewModelByExaminationIdOperation;
			}
			set
			{
				if (value != null)
				{
					m_InstantiateViewportViewModelByExaminationIdOperation = value;
				}
			}
		}

		/// <summary>
		/// Gets the view one image button tooltip text.
		/// </summary>
		/// <value>The view one image button tooltip.</value>
		public string ViewOneImageButtonTooltip
		{
			get { return NlsId.Viewing_OneImagesButton.GetTranslation(); }
		}

		/// <summary>
		/// Gets the view two images button tooltip text.
		/// </summary>
		/// <value>The view two images button tooltip.</value>
		public string ViewTwoImagesButtonTooltip
		{
			get { return NlsId.Viewing_TwoImagesButton.GetTranslation(); }
		}

		/// <summary>
		/// Gets the view four images button tooltip text.
		/// </summary>
		/// <value>The view four images button tooltip.</value>
		public string ViewFourImagesButtonTooltip
		{
			get { return NlsId.Viewing_FourImagesButton.GetTranslation(); }
		}
	}
}
