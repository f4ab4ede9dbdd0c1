/*
 * Loops an animated GIF by swapping the Image's Source on a dispatcher timer. Every frame shows
 * for a fixed 100 ms.
 */
using System;
using System.IO;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Soldenix.Tools.SelleTra.Controls
{
    /// <summary>
    /// An Image that plays an animated GIF frame by frame.
    /// </summary>
    public class AnimatedImage : Image
    {
        private GifBitmapDecoder _decoder;
        private DispatcherTimer _timer;
        private int _frame;

        public void Play(byte[] gif)
        {
            // OnLoad decodes everything at once, so the frames can be read later from the
            // in-memory stream.
            _decoder = new GifBitmapDecoder(new MemoryStream(gif), BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
            _frame = 0;
            Source = _decoder.Frames[0];

            // A second Play stops the previous timer, so only one animation drives the Source.
            _timer?.Stop();
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _timer.Tick += (s, e) =>
            {
                // Wraps back to the first frame; with 4 frames, frame 3 goes to (3 + 1) % 4 = 0.
                _frame = (_frame + 1) % _decoder.Frames.Count;
                Source = _decoder.Frames[_frame];
            };
            _timer.Start();
        }
    }
}
