/*
 * An MvxListView that lets a row be swiped left to uncover the area behind its linearLayoutMain
 * layout, and keeps at most one row open. OnInterceptTouchEvent records, on each Down, which row
 * is under the finger and starts a velocity tracker. OnTouch, registered as the list's own touch
 * listener, turns a leftward Move into a dragged SelectedRowView, and on Up it either snaps that
 * row open as EditedView or slides it back. The open row is stored on the adapter through
 * ISwipeMvxAdapter. A scroll, a touch elsewhere or setting IsEdited to false closes it through
 * EndEditView, and item commands are suppressed while any swipe state is active.
 */
using System;
using System.Threading;
using Android.Appwidget;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Support.V4.Widget;
using Android.Util;
using Android.Views;
using Android.Views.Animations;
using Android.Widget;
using MvvmCross.Binding.Droid.Views;
using MvvmCross.Platform;
using Galtetec.Core.ViewModels;
using Galtetec.Droid.Helpers;
using MvvmCross.Droid.Shared.Presenter;
using MvvmCross.Core.ViewModels;

namespace Galtetec.Droid.Controls
{
	/// <summary>
	/// Lets the list keep its open row on the adapter; the EditedView getter reads it back from
	/// there, so with an adapter lacking this interface no row ever counts as open.
	/// </summary>
	public interface ISwipeMvxAdapter
	{
		View EditedView { get; set; }
	}

	public class SwipeMvxListView : MvxListView, View.IOnTouchListener
	{
		private GestureDetector _gestureDetector;
		private float _viewX;
		private View _selectedView;
		private View _editedView;
		private ListView _listViewProfiles;
		/// <summary>
		/// Hold the list-local touch start from each Down; Move and Up measure swipe distances from
		/// these.
		/// </summary>
		private float _downX;
		private float _downY;
		private float _upX;
		private float _upY;
		private TextView _textView;
		/// <summary>
		/// Row under the finger at Down that may become a swipe; cleared once promoted to
		/// SelectedRowView, or when scrolling starts.
		/// </summary>
		private View _downView;
		private ScrollState _scrollState;
		private int _position;
		private bool _isEdited;
		/// <summary>
		/// Created on each intercepted Down and recycled on Up or Cancel by whichever handler
		/// reaches it first; OnTouch treats null as zero velocity.
		/// </summary>
		public VelocityTracker _velocity;
		private bool _isRemoving;
		private bool _isEditedClose;
		/// <summary>
		/// True while a snap or close animation runs, which blocks item commands.
		/// </summary>
		private bool _isAnimation;
		/// <summary>
		/// Set when a rightward Move closes the open row, so the following Up is consumed instead
		/// of acting as a swipe or a tap.
		/// </summary>
		private bool _isEndEditAction;
		private float _lastX;
		private float _lastDeltaX;

		public DrawerLayout DrawerLayout { get; set; }

		public SwipeMvxListView(Context context, IAttributeSet attrs) : base(context, attrs)
		{
			Init();
		}

		public SwipeMvxListView(Context context, IAttributeSet attrs, IMvxAdapter mvxAdapter) : base(context, attrs, mvxAdapter)
		{
			Init();
		}


		public event EventHandler<EventArgs> EditChanged;
		/// <summary>
		/// Setting false closes any open row and clears EditedView, which raises EditChanged.
		/// </summary>
		public bool IsEdited
		{
			get
			{
				return _isEdited;
			}
			set
			{
				_isEdited = value;
				if (_isEdited == false)
				{
					EndEditView();
					EditedView = null;
				}
			}
		}

		/// <summary>
		/// The value lives on the adapter when it implements ISwipeMvxAdapter; otherwise the getter
		/// returns null whatever was set. Every set raises EditChanged.
		/// </summary>
		public View EditedView
		{
			get
			{
				var adapter = this.Adapter as ISwipeMvxAdapter;
				if (adapter != null)
					return adapter.EditedView;
				return null;

			}
			set
			{
				_editedView = value;

				var adapter = this.Adapter as ISwipeMvxAdapter;
				if (adapter != null)
					adapter.EditedView = _editedView;

				if (EditChanged != null)
					EditChanged(this, new EventArgs());
			}
		}

		public event EventHandler<EventArgs> SelectedChanged;
		/// <summary>
		/// Row being dragged by the finger; OnTouch sets it from _downView once a leftward swipe is
		/// recognised and clears it on Up.
		/// </summary>
		public View SelectedRowView
		{
			get
			{
				return _selectedView;
			}
			set
			{
				_selectedView = value;

				if (_selectedView != null)
				{
					// MarkAsRead runs here on the UI thread, while SelectedRowView still holds the row.
					MarkAsRead();
				}

				if (SelectedChanged != null)
					SelectedChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// Acts only when the row is an MvxListItemView bound to a TaskWrapper; other rows are
		/// ignored.
		/// </summary>
		private async void MarkAsRead()
		{
			var viewItem = SelectedRowView as MvxListItemView;
			if (viewItem != null)
			{
				var vm = viewItem.DataContext as TaskWrapper;
				if (vm != null)
				{
					vm.MarkAsRead();
				}
			}
		}

		private void Init()
		{
			// The list handles its own touches in OnTouch, alongside the intercept logic.
			SetOnTouchListener(this);

			_scrollState = ScrollState.Idle;

			// Any scroll state change closes the open row; leaving Idle also drops the pending
			// swipe row, so a scroll is not taken for a swipe.
			ScrollStateChanged += (sender, args) =>
			{
				_scrollState = args.ScrollState;
				if (_scrollState != ScrollState.Idle)
				{
					_downView = null;
				}

				EndEditView();
			};
		}

		public override bool OnInterceptTouchEvent(MotionEvent ev)
		{
			Mvx.Trace(MvvmCross.Platform.Platform.MvxTraceLevel.Diagnostic, ev.Action.ToString());

			if (Enabled)
			{
				switch (ev.Action)
				{
					case MotionEventActions.Down:
						_velocity = VelocityTracker.Obtain();
						var rect = new Rect();
						int childCount = this.ChildCount;
						var listViewCoords = new int[2];
						this.GetLocationOnScreen(listViewCoords);
						// Raw screen coordinates minus the list's screen position give list-local
						// coordinates that match the children's hit rects.
						var x = (int)ev.RawX - listViewCoords[0];
						var y = (int)ev.RawY - listViewCoords[1];
						_viewX = ev.GetX();
						_downX = ev.GetX();
						_downY = ev.GetY();
						_lastX = _downX;

						for (int i = 0; i < childCount; i++)
						{
							var child = this.GetChildAt(i);
							child.GetHitRect(rect);
							if (rect.Contains(x, y))
							{
								// On the open row only its left third is taken over, e.g. 0 to 300
								// for a 900 px main layout; touches elsewhere on it go to the
								// row's own content.
								if (EditedView != null && EditedView == child)
								{
									var mainLayout = child.FindViewById(Resource.Id.linearLayoutMain);
									child.GetHitRect(rect);
									rect.Left = 0;
									rect.Right = mainLayout.Width / 3;


									if (rect.Contains(x, y))
									{
										_downView = child;
										// Stops ancestor views from intercepting the rest of this
										// gesture.
										Parent.RequestDisallowInterceptTouchEvent(true);
										return true;
									}
									else
									{
										_downView = null;
										return base.OnInterceptTouchEvent(ev);
									}
								}
								else
								{
									var mainLayout = child.FindViewById(Resource.Id.linearLayoutMain);
									// Rows without linearLayoutMain cannot be swiped and fall back
									// to default handling.
									if (mainLayout == null)
									{
										return base.OnInterceptTouchEvent(ev);
									}
									else
									{
										_downView = child;
									}

									break;
								}
							}
						}

						// A Down anywhere other than the open row closes it.
						if (EditedView != null && _downView != EditedView)
						{
							EndEditView();
						}

						break;
					case MotionEventActions.Move:
						// With a row open, Moves not started on it are not intercepted; otherwise
						// the base list's touch handling result decides interception.
						if (EditedView != null && _downView == null) return false;
						return base.OnTouchEvent(ev);
					case MotionEventActions.Up:
					case MotionEventActions.Cancel:
						// Recycled here, so OnTouch may see a null tracker for this Up.
						if (_velocity != null)
						{
							_velocity.Recycle();
							_velocity = null;
						}
						if (EditedView == null)
						{
							return base.OnTouchEvent(ev);
						}
						break;
				}
			}

			return base.OnInterceptTouchEvent(ev);
		}

		public bool OnTouch(View v, MotionEvent e)
		{
			try
			{
				switch (e.Action)
				{
					case MotionEventActions.Up:
					case MotionEventActions.Cancel:
						float xVelocity = 0f;
						if (_velocity != null)
						{
							// Units of 1000 give pixels per second; leftward motion is negative.
							_velocity.ComputeCurrentVelocity(1000);
							xVelocity = _velocity.XVelocity;
							_velocity.Recycle();
							_velocity = null;
						}

						// The close already happened during Move, so this Up is only consumed.
						if (_isEndEditAction)
						{
							_isEndEditAction = false;
							return true;
						}

						_upX = e.GetX();
						_upY = e.GetY();

						float deltaX = _upX - _downX;
						float deltaY = _upY - _downY;

						if (SelectedRowView == null)
						{
							// With no row being dragged, a mostly horizontal movement over 50 px
							// is still consumed so it does not count as a tap.
							if (Math.Abs(deltaX) > 50 && Math.Abs(deltaX) > Math.Abs(deltaY))
							{
								return true;
							}
							break;
						}

						var deleteView = SelectedRowView.FindViewById(Resource.Id.linearLayoutMain);
						// Opens when the row is dragged more than 75 px left and the velocity is
						// below 50 px/s, which includes every leftward fling because those
						// velocities are negative.
						if (deltaX < -75 && xVelocity < 50)
						{
							// Slides from the current offset to minus two thirds of the width, and
							// on end the layout is fixed there: width 900 gives left -600 and
							// right 300, uncovering the right two thirds.
							TranslateAnimation anim = new TranslateAnimation(0, (-deleteView.Width / 3 * 2 - deleteView.Left), 0, 0);
							anim.Duration = 100;
							_isAnimation = true;
							anim.AnimationEnd += (object sender, Animation.AnimationEndEventArgs args) =>
							{
								deleteView.Layout(-deleteView.Width / 3 * 2, deleteView.Top, deleteView.Width / 3, deleteView.Bottom);
								deleteView.ClearAnimation();
								_isAnimation = false;
							};
							// The opened row becomes EditedView and the drag ends; this branch
							// does not consume the Up.
							EditedView = SelectedRowView;
							SelectedRowView = null;
							deleteView.StartAnimation(anim);
						}
						else
						{
							// Otherwise the row slides back to 0, both states are cleared and the
							// Up is consumed.
							var anim = new TranslateAnimation(0, (-deleteView.Left), 0, 0);
							anim.Duration = 100;
							anim.FillAfter = true;
							_isAnimation = true;
							anim.AnimationEnd += (object sender, Animation.AnimationEndEventArgs args) =>
							{
								deleteView.Layout(0, deleteView.Top, deleteView.Width, deleteView.Bottom);
								deleteView.ClearAnimation();
								_isAnimation = false;
							};
							EditedView = null;
							SelectedRowView = null;
							deleteView.StartAnimation(anim);
							return true;
						}
						break;
					case MotionEventActions.Move:
						if (_downView != null || SelectedRowView != null)
						{
							if (_velocity != null)
							{
								_velocity.AddMovement(e);
							}

							if (_downView != null)
							{
								float valueX = e.GetX() - _downX;
								float valueY = e.GetY() - _downY;

								// Movements under 20 px on both axes are ignored until the gesture
								// shows a direction.
								if (Math.Abs(valueX) < 20 && Math.Abs(valueY) < 20) break;

								if (Math.Abs(valueX) > Math.Abs(valueY))
								{
									// A leftward swipe while a row is open is consumed. With none
									// open, the down row becomes SelectedRowView, which also marks
									// its item read, and _downView is cleared so later Moves only
									// drag.
									if (valueX < 0)
									{
										if (EditedView != null)
										{
											return true;
										}
										else
										{
											SelectedRowView = _downView;
											_downView = null;
										}

									}
									else
									{
										// A rightward swipe while a row is open closes it and
										// flags the coming Up.
										if (EditedView != null)
										{
											EndEditView();
											_isEndEditAction = true;
											return true;
										}
									}

								}
								else
								{
									// Mostly vertical movement is left unhandled so the list can
									// scroll.
									return false;
								}
							}

							if (SelectedRowView != null)
							{
								var mainLayout = SelectedRowView.FindViewById(Resource.Id.linearLayoutMain);
								// The main layout follows the finger relative to the Down x. An
								// offset that would push its right edge past the list width resets
								// to 0: a 1080 px list and layout dragged +30 gives 0. Leftward
								// offsets apply unchanged.
								var position = (int)(e.GetX() - _viewX);
								if (position + mainLayout.Width > Width)
								{
									position = 0;
								}
								var right = position + mainLayout.Width;
								mainLayout.Layout(position, mainLayout.Top, right, mainLayout.Bottom);
								return true;
							}
						}
						break;
				}
			}
			catch (Exception ex)
			{
				// Any exception is reported with its message, stack trace and the app's version
				// name, and the event is then left unhandled.
				Reporting.SendCrashReport(ex.Message + "\nStackTrace:" + ex.StackTrace, Context.PackageManager.GetPackageInfo(Context.PackageName, 0).VersionName);
			}
			return false;
		}

		protected override void ExecuteCommandOnItem(System.Windows.Input.ICommand command, int position)
		{
			// Item taps are ignored while a row is open, animating or being dragged, or while a
			// close is pending.
			if (EditedView != null || _isAnimation || SelectedRowView != null || _isEndEditAction)
				return;

			base.ExecuteCommandOnItem(command, position);
		}

		public void EndEditView()
		{
			if (EditedView != null)
			{
				var mainLayout = EditedView.FindViewById(Resource.Id.linearLayoutMain);
				// The animation takes the current Left before the layout is reset to 0, so the row
				// is drawn from its old offset and slides back, e.g. from -600 to 0.
				var anim = new TranslateAnimation(mainLayout.Left, 0, 0, 0);
				anim.Duration = 100;
				mainLayout.Layout(0, mainLayout.Top, mainLayout.Width, mainLayout.Bottom);
				_isAnimation = true;
				anim.AnimationEnd += (object sender, Animation.AnimationEndEventArgs args) =>
				{
					_isAnimation = false;
				};
				mainLayout.StartAnimation(anim);
				// Clearing EditedView also raises EditChanged.
				EditedView = null;
			}
		}
	}
}
