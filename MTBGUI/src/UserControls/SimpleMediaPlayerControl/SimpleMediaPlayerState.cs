/*
 * The playback states of the simple media player control.
 */
namespace MTBGUI.UserControls.SimpleMediaPlayerControl
{
	public enum SimpleMediaPlayerState
	{
		Stopped,
		Playing,
		Paused
	}
}
