/*
 * Image button whose image is an ImageSource dependency property, so XAML can bind or style it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Liquid.Custom
{
    public class ImageButton : Button
    {
        public ImageSource ButtonImage
        {
            get { return (ImageSource)GetValue(ButtonImageProperty); }
            set { SetValue(ButtonImageProperty, value); }
        }
        /// <summary>
        /// Registered with a null default; AffectsRender makes WPF re-render the button when the
        /// image changes.
        /// </summary>
        public static readonly DependencyProperty ButtonImageProperty
            = DependencyProperty.Register("ButtonImage", typeof(ImageSource), typeof(ImageButton),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));
    }
}
