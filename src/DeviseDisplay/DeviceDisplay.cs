using UnityEngine;
namespace DeviseDisplay
{
    public class DeviceDisplay : MonoBehaviour
    {
        public static float ScaleFactor
        {
            get
            {
                float ScaleFactor = 1.0f;

                // The starting 1.0 is always replaced, so the value comes only from
                // DisplayMetricsAndroid.
                ScaleFactor = DisplayMetricsAndroid.Density;

                return ScaleFactor;
            }
        }
    }
}
