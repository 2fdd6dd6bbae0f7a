using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using IslandGolf.Services;
using Microsoft.Extensions.DependencyInjection;

namespace IslandGolf;

//The clubhouse's short vocabulary of motion: a card lifts a hair to meet the cursor (Lift), and one of its
//buttons makes the click the game's own sound, once (Plink).
public static class ClubhouseMotion
{
    /// <summary>
    /// Negative Y moves up, so the card rises by this many device-independent pixels and settles
    /// back to zero.
    /// </summary>
    private const double LiftHeight = 2;
    private static readonly Duration LiftTime = TimeSpan.FromMilliseconds(120);

    public static readonly DependencyProperty LiftProperty = DependencyProperty.RegisterAttached(
        "Lift", typeof(bool), typeof(ClubhouseMotion), new PropertyMetadata(false, OnLiftChanged));
    public static bool GetLift(DependencyObject d) => (bool)d.GetValue(LiftProperty);
    public static void SetLift(DependencyObject d, bool value) => d.SetValue(LiftProperty, value);

    private static void OnLiftChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not UIElement element) return;
        if ((bool)e.NewValue)
        {
            // This replaces whatever RenderTransform the element had; Glide only animates a
            // TranslateTransform, so replacing it later leaves the lift silent.
            element.RenderTransform = new TranslateTransform();
            element.MouseEnter += Lift_MouseEnter;
            element.MouseLeave += Lift_MouseLeave;
        }
        else { element.MouseEnter -= Lift_MouseEnter; element.MouseLeave -= Lift_MouseLeave; }
    }

    private static void Lift_MouseEnter(object sender, MouseEventArgs e) => Glide(sender, -LiftHeight);
    private static void Lift_MouseLeave(object sender, MouseEventArgs e) => Glide(sender, 0);

    private static void Glide(object sender, double y)
    {
        if (sender is not UIElement element || element.RenderTransform is not TranslateTransform lift) return;
        // With no From value the animation starts at the current animated Y, so leaving mid-rise
        // glides back from there instead of jumping.
        lift.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(y, LiftTime) { EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut } });
    }

    public static readonly DependencyProperty PlinkProperty = DependencyProperty.RegisterAttached(
        "Plink", typeof(bool), typeof(ClubhouseMotion), new PropertyMetadata(false, OnPlinkChanged));
    public static bool GetPlink(DependencyObject d) => (bool)d.GetValue(PlinkProperty);
    public static void SetPlink(DependencyObject d, bool value) => d.SetValue(PlinkProperty, value);

    private static void OnPlinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not ButtonBase button) return;
        if ((bool)e.NewValue) button.Click += Plink_Click;
        else button.Click -= Plink_Click;
    }

    //A card's buttons call the sound when clicked; a button that already answers with one of its own (the
    //record row plays its celebration, the toolbar its own glyphs) simply doesn't carry the flag.
    private static void Plink_Click(object sender, RoutedEventArgs e) => Plink();

    /// <summary>
    /// Settings are fetched on every click, so a changed EffectLevel applies at once.
    /// </summary>
    public static void Plink() => SoundEffects.Play(SoundEffects.Kind.Plink, App.Current.Services.GetRequiredService<UserSettings>().EffectLevel);
}
