/*
 * Code-behind for a player control that is its own DataContext and drives a SimpleMediaPlayer
 * through a Stopped, Playing and Paused state machine. PlayOrPause opens FileName, toggles pause,
 * or reopens it when the name changed since the last open. The position slider is one-way bound to
 * the player's Position in seconds, detached while the mouse is down, and seeks on release. The
 * Previous and Next buttons raise events so the host can change FileName, then start playback
 * unless already playing.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using MTBGUI.UserControls.SimpleMediaPlayerControl.Converters;

namespace MTBGUI.UserControls.SimpleMediaPlayerControl
{
	public partial class SimpleMediaPlayerControl : UserControl, INotifyPropertyChanged
	{
		public static readonly DependencyProperty FileNameProperty = DependencyProperty.Register("FileName", typeof(string), typeof(SimpleMediaPlayerControl), new PropertyMetadata(null));

		private readonly SimpleMediaPlayer _simpleMediaPlayer;
		private SimpleMediaPlayerState _playerState;
		private int _previousPosition;

		private string oldFileName = "";

		private readonly TimeSpanToSecondsConverter _timeSpanToSecondsConverter = new TimeSpanToSecondsConverter();

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public SimpleMediaPlayerControl()
		{
			InitializeComponent();

			_simpleMediaPlayer = new SimpleMediaPlayer();

			// Must precede the binding setup, which takes DataContext as its binding source.
			DataContext = this;

			PositionSliderSetupPositionBinding();

			MediaPlayer.MediaEnded += delegate
			{
				PlayerState = SimpleMediaPlayerState.Stopped;
			};
		}

		public SimpleMediaPlayer MediaPlayer
		{
			get { return _simpleMediaPlayer; }
		}

		public string FileName
		{
			get { return (string)GetValue(FileNameProperty); }
			set
			{
				SetValue(FileNameProperty, value);
				NotifyPropertyChanged("PlayerState");
			}
		}

		public SimpleMediaPlayerState PlayerState
		{
			get { return _playerState; }
			set
			{
				// IsPlaying, IsPaused and IsStopped derive from this field, so each is notified
				// too.
				_playerState = value;
				NotifyPropertyChanged("PlayerState");
				NotifyPropertyChanged("IsPlaying");
				NotifyPropertyChanged("IsPaused");
				NotifyPropertyChanged("IsStopped");
			}
		}

		public bool IsPlaying
		{
			get { return PlayerState == SimpleMediaPlayerState.Playing; }
		}

		public bool IsPaused
		{
			get { return PlayerState == SimpleMediaPlayerState.Paused; }
		}

		public bool IsStopped
		{
			get { return PlayerState == SimpleMediaPlayerState.Stopped; }
		}

		public void PlayOrPause()
		{
			if (MediaPlayer != null)
			{
				// Checked on every call; when false, only NotInstalled is raised and playback is
				// not touched.
				if (!MediaPlayer.IsInstalled)
				{
					if (NotInstalled != null)
						NotInstalled();
				}
				else if (File.Exists(FileName))
				{
					// A changed file name (case-insensitive) while not playing forces a fresh
					// open: paused on a.mp3 with FileName now b.mp3 goes to Stopped, so the switch
					// closes and opens b.mp3.
					if ((PlayerState != SimpleMediaPlayerState.Playing) &&
						(!oldFileName.Equals(FileName, StringComparison.InvariantCultureIgnoreCase)))
					{
						PlayerState = SimpleMediaPlayerState.Stopped;
					}

					switch (PlayerState)
					{
						case SimpleMediaPlayerState.Stopped:
							MediaPlayer.Close();
							MediaPlayer.Open(new Uri(FileName));
							// Remembered so the next call can detect that FileName has changed.
							oldFileName = FileName;
							MediaPlayer.Play();
							PlayerState = SimpleMediaPlayerState.Playing;
							break;
						case SimpleMediaPlayerState.Playing:
							MediaPlayer.Pause();
							PlayerState = SimpleMediaPlayerState.Paused;
							break;
						case SimpleMediaPlayerState.Paused:
							MediaPlayer.Play();
							PlayerState = SimpleMediaPlayerState.Playing;
							break;
					}
				}
			}
		}

		private void PlayButtonClick(object sender, RoutedEventArgs e)
		{
			PlayOrPause();
		}

		public void Stop()
		{
			MediaPlayer.Stop();
			PlayerState = SimpleMediaPlayerState.Stopped;
		}

		private void StopButtonClick(object sender, RoutedEventArgs e)
		{
			Stop();
		}

		public event OnMediaPlayerNotInstalled NotInstalled;
		public delegate void OnMediaPlayerNotInstalled();


		public event OnNextHandler Next;
		public delegate void OnNextHandler();//OnNextHandlerされたデリゲート型を宣言する

		public event OnPreviousHandler Previous;    //OnPreviousHandlerされたイベントを登録する。
		public delegate void OnPreviousHandler();    //OnPreviousHandlerされたデリゲート型を宣言する

		#region PositionSliderEvents
		private void PositionSliderSetupPositionBinding()
		{
			var bindingSource = DataContext;

			var positionBinding = new Binding("MediaPlayer.Position")
			{
				Converter = _timeSpanToSecondsConverter,
				Mode = BindingMode.OneWay,
				Source = bindingSource
			};

			PositionSlider.SetBinding(RangeBase.ValueProperty, positionBinding);
		}

		private void PositionSliderClearPositionBinding()
		{
			BindingOperations.ClearBinding(PositionSlider, RangeBase.ValueProperty);
		}

		private void PositionSlider_MouseDown(object sender, MouseButtonEventArgs e)
		{
			// Clearing the binding stops timer updates from moving the thumb while dragging; it
			// also drops the bound value, so the rounded position is written back.
			_previousPosition = (int)Math.Round(PositionSlider.Value);

			PositionSliderClearPositionBinding();

			PositionSlider.Value = _previousPosition;
		}

		private void PositionSlider_MouseUp(object sender, MouseButtonEventArgs e)
		{
			// Seeks only on a move of at least one second: with 42 stored, 42.6 does nothing,
			// while 43.2 seeks to 43 s.
			if (Math.Abs(_previousPosition - PositionSlider.Value) >= 1)
			{
				MediaPlayer.Position = new TimeSpan(0, 0, 0, (int)Math.Round(PositionSlider.Value));
			}

			// Reattaching resumes following the player's Position.
			PositionSliderSetupPositionBinding();
		}
		#endregion

		private void PreviousButtonClick(object sender, RoutedEventArgs e)
		{
			if (Previous != null)
			{
				Previous();
			}
			// Runs after the host handler has had its chance to change FileName; forcing Stopped
			// makes PlayOrPause open and play the current file.
			if (PlayerState != SimpleMediaPlayerState.Playing)
			{
				PlayerState = SimpleMediaPlayerState.Stopped;
                PlayButtonClick(sender, e);
			}
		}

		private void NextButtonClick(object sender, RoutedEventArgs e)
		{
			if (Next != null)
			{
				Next();
			}
			if (PlayerState != SimpleMediaPlayerState.Playing)
			{
				PlayerState = SimpleMediaPlayerState.Stopped;
                PlayButtonClick(sender, e);
			}
		}

	}
}
