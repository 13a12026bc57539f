/*
 * Resolves clip names to paths under streaming assets and creates a configured video player
 * wrapper for a GameObject. SetupVideoPlayer builds the path with GetMoviePath, creates the
 * wrapper, and registers it with the pause handler when one exists.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Video;

public static class VideoPlayerHelper
{
    public static string GetMoviePath(string moviePath, string folder = "VideoClips")
    {
        // A null folder becomes empty, so the clip sits directly under streaming assets with no
        // extra separator.
        if (folder == null)
            folder = "";
        // Adds a trailing separator only when missing; "VideoClips" plus "a.mp4" gives
        // streamingAssetsPath/VideoClips/a.mp4.
        if (folder != "" && !folder.EndsWith(Path.DirectorySeparatorChar.ToString()))
            folder = folder + Path.DirectorySeparatorChar;
        return Utils.FormatFilePath(Application.streamingAssetsPath + Path.DirectorySeparatorChar + folder + moviePath);
    }

    public static IVideoPlayerWrapper SetupVideoPlayer(this GameObject gameObject, string moviePath, string folder = "VideoClips", int width = 1920, int height = 1080, bool? loops = null,
        VideoAspectRatio aspectRatio = VideoAspectRatio.FitInside)
    {
        // The unresolved name is kept and handed to the wrapper alongside the full path.
        var rawMovie = moviePath;
        moviePath = GetMoviePath(moviePath, folder);
        IVideoPlayerWrapper videoPlayer = new UnityVideoPlayerWrapper(gameObject, moviePath, width, height, aspectRatio, rawMovie);
        // Null leaves the wrapper's own looping setting untouched.
        if (loops != null)
            videoPlayer.SetLooping(loops.Value);
        if (LocalPlayWebPauseGame.Instance != null)
            LocalPlayWebPauseGame.Instance.AddVideoPlayer(videoPlayer);
        // Forces a full garbage collection on every player setup.
        GC.Collect();
        return videoPlayer;
    }
}
