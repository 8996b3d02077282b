// Stand-in for FormsVideoLibrary: VideoPlayer, a view that plays a video from a VideoSource.
// The phone stand-in plays no pictures; it shows which video the player holds.
using Xamarin.Forms;

namespace FormsVideoLibrary
{
    /// <summary>
    /// Unlike the library's player, this one has no Play, Pause or Stop methods and no position.
    /// </summary>
    public class VideoPlayer : View
    {
        public static readonly BindableProperty SourceProperty =
            BindableProperty.Create(nameof(Source), typeof(VideoSource), typeof(VideoPlayer), null);

        public static readonly BindableProperty AutoPlayProperty =
            BindableProperty.Create(nameof(AutoPlay), typeof(bool), typeof(VideoPlayer), true);

        public VideoSource Source
        {
            get { return (VideoSource)GetValue(SourceProperty); }
            set { SetValue(SourceProperty, value); }
        }

        public bool AutoPlay
        {
            get { return (bool)GetValue(AutoPlayProperty); }
            set { SetValue(AutoPlayProperty, value); }
        }
    }

    /// <summary>Where a video comes from; a text (as a binding gives it) is an address.</summary>
    public abstract class VideoSource : Element
    {
        public static VideoSource FromUri(string uri) => new UriVideoSource { Uri = uri };

        public static implicit operator VideoSource(string uri) => uri == null ? null : FromUri(uri);
    }

    public class UriVideoSource : VideoSource
    {
        public string Uri { get; set; }
        public override string ToString() => Uri;
    }
}
