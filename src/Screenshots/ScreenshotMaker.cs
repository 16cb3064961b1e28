/*
 * Renders theCamera offscreen at each resolution in the table, on the K key or a MakeScreenshots
 * call, and writes PNGs to a Screenshots folder in the parent of Application.dataPath. The
 * framework gameplay and windows canvases and the listed canvases switch to camera space, so the
 * render includes the UI. Before each capture they are resized to a layout 1080 units high, and
 * they return to overlay afterwards. The static index numbers each batch, so later runs do not
 * overwrite earlier files.
 */
using BravoVio.StackEyes.Gameplay.Cameras;
using HFramework.API;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace BravoVio.StackEyes.Screenshots
{
    public class ScreenshotMaker : MonoBehaviour
    {
        private enum ScreenshotType
        {
            iPhone,
            iPad,
            iPhoneX,
            GP
        }

        [SerializeField]
        private Camera theCamera;
        [SerializeField]
        private float planeDistance;
        [SerializeField]
        private Canvas[] canvases;

        /// <summary>
        /// The canvas height in layout units at every capture resolution.
        /// </summary>
        private const int CANVAS_SCALER_RES_Y = 1080;

        /// <summary>
        /// Shared by all instances, starts at 1 and is printed with two digits.
        /// </summary>
        private static int index = 1;

        /// <summary>
        /// GP and iPhone share 1242x2208, so each batch writes two files at that size.
        /// </summary>
        private readonly Dictionary<ScreenshotType, Vector2> resolutions = new Dictionary<ScreenshotType, Vector2>
        {
            { ScreenshotType.GP, new Vector2(1242, 2208) },
            { ScreenshotType.iPhone, new Vector2(1242, 2208) },
            { ScreenshotType.iPad, new Vector2(2048, 2732) },
            { ScreenshotType.iPhoneX, new Vector2(1125, 2436) },
        };

        private string directory;
        private Canvas gameplayCanvas;
        private Canvas windowsCanvas;

        private void Awake()
        {
            directory = string.Format(Directory.GetParent(Application.dataPath) + "/Screenshots");

            // Does nothing if the folder already exists.
            Directory.CreateDirectory(directory);

            GetFrameworkUI();
        }

        private void GetFrameworkUI()
        {
            gameplayCanvas = HApi.UI.GameplayCanvas;
            windowsCanvas = HApi.UI.WindowsCanvas;
        }

        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.K))
            {
                MakeScreenshots();
            }
        }

        public void MakeScreenshots()
        {
            // Overlay canvases do not appear in a camera render, hence the switch before
            // capturing.
            ChangeGUISpace(RenderMode.ScreenSpaceCamera);

            foreach (KeyValuePair<ScreenshotType, Vector2> pair in resolutions)
            {
                CaptureScreenshot(pair.Key, pair.Value);
            }

            ChangeGUISpace(RenderMode.ScreenSpaceOverlay);

            // Moves to the next batch number only after every type has been saved.
            index++;
        }

        private void ChangeGUISpace(RenderMode renderMode)
        {
            ChangeCanvasRenderMode(gameplayCanvas, renderMode);
            ChangeCanvasRenderMode(windowsCanvas, renderMode);

            foreach (Canvas canvas in canvases)
            {
                ChangeCanvasRenderMode(canvas, renderMode);
            }

            // Applies the render-mode changes before the camera renders.
            Canvas.ForceUpdateCanvases();
        }

        private void ChangeCanvasRenderMode(Canvas canvas, RenderMode renderMode)
        {
            canvas.renderMode = renderMode;
            canvas.worldCamera = theCamera;
            canvas.planeDistance = planeDistance;
            canvas.sortingLayerName = "GUI";
        }

        private void CaptureScreenshot(ScreenshotType type, Vector2 resolution)
        {
            AdjustCameraSize(resolution);
            AdjustFrameworkGUI(resolution);

            // A 24-bit depth buffer is used. The texture is RGB24, so the PNG has no alpha.
            RenderTexture renderTexture = new RenderTexture((int)resolution.x, (int)resolution.y, 24);
            Texture2D screenShot = new Texture2D((int)resolution.x, (int)resolution.y, TextureFormat.RGB24, false);

            // ReadPixels copies from RenderTexture.active, so this must be set and the camera
            // rendered before the read.
            RenderTexture.active = renderTexture;
            theCamera.targetTexture = renderTexture;
            theCamera.Render();

            screenShot.ReadPixels(new Rect(0, 0, (int)resolution.x, (int)resolution.y), 0, 0);

            SaveScreenshot(GetScreenShotName(type), screenShot);
            // Frees the texture once its bytes are written.
            Destroy(screenShot);

            // Detaches the camera before destroying its target, so later renders go back to the
            // screen.
            Clear(renderTexture);
        }

        private void AdjustCameraSize(Vector2 resolution)
        {
        }

        private void AdjustFrameworkGUI(Vector2 resolution)
        {
            // For iPad, 1080 / 2732 is about 0.395, so the canvases become about 809.6 x 1080.
            float scaleFactor = CANVAS_SCALER_RES_Y / resolution.y;

            RectTransform gameplayTransform = gameplayCanvas.GetComponent<RectTransform>();
            RectTransform windowsTransform = windowsCanvas.GetComponent<RectTransform>();

            gameplayTransform.sizeDelta = new Vector2(scaleFactor * resolution.x, CANVAS_SCALER_RES_Y);
            windowsTransform.sizeDelta = new Vector2(scaleFactor * resolution.x, CANVAS_SCALER_RES_Y);

            // Rebuilds the layouts at the new size before the camera renders.
            LayoutRebuilder.ForceRebuildLayoutImmediate(windowsTransform);
            LayoutRebuilder.ForceRebuildLayoutImmediate(gameplayTransform);
            Canvas.ForceUpdateCanvases();
        }

        private void SaveScreenshot(string filename, Texture2D screenShot)
        {
            byte[] bytes = screenShot.EncodeToPNG();
            File.WriteAllBytes(filename, bytes);

            Debug.LogFormat("Screenshot created: {0}", filename);
        }

        private void Clear(RenderTexture renderTexture)
        {
            theCamera.targetTexture = null;
            RenderTexture.active = null;

            Destroy(renderTexture);
        }

        private string GetScreenShotName(ScreenshotType type)
        {
            // For example, Screen_iPad_01.png in the first batch.
            return string.Format("{0}/Screen_{1}_{2}.png",
                                 directory,
                                 type,
                                 index.ToString("00"));
        }
    }
}
