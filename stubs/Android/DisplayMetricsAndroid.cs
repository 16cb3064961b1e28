// Stand-in for the Android display-metrics helper (DisplayMetricsAndroid): a settable stand-in screen; not the plugin's code.
/// <summary>Density of the stand-in screen: its dpi over Android's baseline of 160.</summary>
public static class DisplayMetricsAndroid
{
    public static float Dpi { get; set; } = 320f;

    public static float Density => Dpi / 160f;
}
