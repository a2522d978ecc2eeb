// Replacement for the MaterialDesignThemes package, which is not served here. It holds only what
// the page XAMLs use: TransitioningContent and the TransitionEffect markup extension.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public enum TransitionEffectKind
    {
        SlideInFromRight
    }

    /// <summary>
    /// Written in XAML as {TransitionEffect SlideInFromRight, Duration=0:0:0.3}.
    /// </summary>
    public class TransitionEffect : MarkupExtension
    {
        public TransitionEffect(TransitionEffectKind kind)
        {
            Kind = kind;
        }

        public TransitionEffectKind Kind { get; set; }
        public TimeSpan Duration { get; set; } = TimeSpan.FromMilliseconds(400);

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }

    /// <summary>
    /// Plays its OpeningEffect each time it is loaded into a visual tree.
    /// </summary>
    public class TransitioningContent : ContentControl
    {
        public static readonly DependencyProperty OpeningEffectProperty = DependencyProperty.Register(
            "OpeningEffect", typeof(TransitionEffect), typeof(TransitioningContent));

        public TransitionEffect OpeningEffect
        {
            get { return (TransitionEffect)GetValue(OpeningEffectProperty); }
            set { SetValue(OpeningEffectProperty, value); }
        }

        public TransitioningContent()
        {
            Loaded += (s, e) => runOpeningEffect();
        }

        private void runOpeningEffect()
        {
            if (OpeningEffect == null)
                return;

            // SlideInFromRight, the one kind: starts one width to the right and slides into place.
            TranslateTransform slide = new TranslateTransform(ActualWidth, 0);
            RenderTransform = slide;
            DoubleAnimation animation = new DoubleAnimation(ActualWidth, 0, new Duration(OpeningEffect.Duration));
            animation.EasingFunction = new CubicEase { EasingMode = EasingMode.EaseOut };
            slide.BeginAnimation(TranslateTransform.XProperty, animation);
        }
    }
}
