/*
 * Exposes the Android display density from DisplayMetricsAndroid as a static scale factor.
 */
using UnityEngine;
namespace DeviseDisplay
{
    public class DeviceDisplay : MonoBehaviour
    {
        public static float ScaleFactor
        {
            get
            {
                return DisplayMetricsAndroid.Density;
            }
        }
    }
}
