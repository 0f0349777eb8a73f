/*
 * Declares a player's controls for the open file. Subtitle and audio streams are listed and chosen
 * through the descriptors it returns, closed captions are shown or hidden, the position seeks
 * within the duration, and the aspect ratio mode can be set and read.
 */
using System.Collections.Generic;

namespace WinTVPublic
{
  /// <summary>
  /// Subtitles, closed captions, position, audio streams and aspect ratio of the played file.
  /// </summary>
  public interface IPlaybackServices
  {
    List<SubtitleDescriptor> GetSubtitleStreams();
    int GetSubtitleStreamCount();
    SubtitleDescriptor GetSubtitleStream(int index);
    void SelectSubtitle(SubtitleDescriptor subtitleDescriptor);
    void ShowClosedCaptions();
    void HideClosedCaptions();
    double GetDuration();
    double GetPosition();
    void SetPosition(double position);
    List<AudioDescriptor> GetAudioStreams();
    int GetAudioStreamCount();
    AudioDescriptor GetAudioStream(int index);
    void SelectAudio(AudioDescriptor audioDescriptor);
    void SetAspectRatioMode(AspectRatioMode aspectRatioMode);
    AspectRatioMode GetAspectRatioMode();
  }
}
