/*
 * Plays media from a temporary copy of a local file rather than from the file itself. Each open
 * copies the source to a uniquely named file in the temp folder and plays that copy. The copy is
 * deleted on Stop, when media ends, before the next open, and at finalization. A one-second timer
 * raises change notifications for Position, and opening media raises one for NaturalDuration, so
 * bindings refresh.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Media;
using Logging;
using Microsoft.Win32;

namespace MTBGUI.UserControls.SimpleMediaPlayerControl
{
	public class SimpleMediaPlayer : MediaPlayer, INotifyPropertyChanged
	{
		private Timer PositionTimer;
		private string bufferedFile;

		public event PropertyChangedEventHandler PropertyChanged;

		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(info));
			}
		}

		public SimpleMediaPlayer()
		{
			// Due time 0 and period 1000 ms; the callback runs on a thread-pool thread, and
			// exceptions from handlers are swallowed so later ticks still fire.
			PositionTimer = new Timer(delegate
			{
				try
				{
					NotifyPropertyChanged("Position");
				}
				catch
				{
					// ignored
				}
			}, null, 0, 1000);

			MediaOpened += delegate { NotifyPropertyChanged("NaturalDuration"); };

			MediaEnded += delegate { DeleteBufferFile(); };
		}

		~SimpleMediaPlayer()
		{
			DeleteBufferFile();
		}

		private void DeleteBufferFile()
		{
			try
			{
				if (!string.IsNullOrEmpty(bufferedFile) && File.Exists(bufferedFile))
				{
					File.Delete(bufferedFile);
					// Cleared only after a successful delete, so a later call with no file becomes
					// a no-op.
					bufferedFile = null;
				}
			}
			catch (Exception e)
			{
				Log<MainWindow>.LogException(e, "", TraceEventType.Error);
			}
		}

		public new void Stop()
		{
			base.Stop();
			DeleteBufferFile();
		}

		public new void Open(Uri source)
		{
			DeleteBufferFile();

			// Sources that are not existing local files leave nothing open, since the earlier copy
			// was already removed.
			if (source.IsFile && File.Exists(source.LocalPath))
			{
				var extension = Path.GetExtension(source.LocalPath);

				// ChangeExtension inserts a dot, so "song.mp3" becomes "song.<guid>.mp3" in the
				// temp folder, which keeps repeated opens of one file from colliding.
				bufferedFile = Path.GetTempPath() + Path.ChangeExtension(Path.GetFileName(source.LocalPath), Guid.NewGuid().ToString() + extension);

				File.Copy(source.LocalPath, bufferedFile, true);
				base.Open(new Uri(bufferedFile));
			}
		}

		public bool IsInstalled
		{
			get
			{
				var isInstalled = false;

				// `using var` disposes the key when the getter returns; a missing key or value
				// yields false.
				using var registryKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Active Setup\Installed Components\{6BF52A52-394A-11d3-B153-00C04F79FAA6}");
				if (registryKey != null)
				{
					var value = registryKey.GetValue("IsInstalled");
					if (value != null)
						isInstalled = Convert.ToBoolean(value);
				}

				return isInstalled;
			}
		}
	}
}
