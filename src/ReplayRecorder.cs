/*
 * Captures a screenshot after a delay by rendering a dedicated camera into its render texture and
 * copying 1375×720 pixels into a single static texture. It can then write that texture as a
 * numbered PNG under the temporary cache folder. TakeScreenshot must finish before SaveScreenShot
 * reads the texture.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;

public class ReplayRecorder : MonoBehaviour
{
    [SerializeField]
    private Camera screenCamera;

    private static int id;
    private static readonly string filename = "sweetmeat-screenshot-{0}.png";
    public static string lastFilename
    {
        get
        {
            // Uses the current id, so after a save it names the file just written; for example,
            // the first save yields id 1.
            return String.Format(filename, id);
        }
    }
    public static string lastImageFullPath
    {
        get
        {
            return String.Format("{0}/screenshots/{1}", Application.temporaryCachePath, lastFilename);
        }
    }

    private static Texture2D texture;
    public static Texture2D Texture
    {
        get
        {
            return texture;
        }
    }

    public void TakeScreenshot(float delay)
    {
        StartCoroutine(TakeScreenshotInternal(delay));
    }

    private IEnumerator TakeScreenshotInternal(float delay)
    {
        yield return new WaitForSeconds(delay);
        screenCamera.enabled = true;
        
        // Pixels are read at the end of the frame, after the camera has been enabled for that
        // frame.
        yield return new WaitForEndOfFrame();

        RenderTexture currentRT = RenderTexture.active;
        RenderTexture.active = screenCamera.targetTexture;
        screenCamera.Render();

        // Created once and reused by every capture and every instance.
        if (texture == null)
        {
            texture = new Texture2D(1375, 720, TextureFormat.RGB24, false);
        }

        texture.ReadPixels(new Rect(0, 0, 1375, 720), 0, 0);
        texture.Apply();

        // Restores whichever render texture was active before the capture.
        RenderTexture.active = currentRT;

        screenCamera.enabled = false;
    }

    public void SaveScreenShot()
    {
        byte[] data = texture.EncodeToPNG();
        DirectoryInfo screenshotsFolder = new DirectoryInfo(Application.temporaryCachePath + "/screenshots");
        if (!screenshotsFolder.Exists)
        {
            screenshotsFolder.Create();
        }

        // Incremented before the path is built, so the path and lastFilename both match this save.
        ++id;
        FileStream fileStream = new FileStream(lastImageFullPath, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
        BinaryWriter binary = new BinaryWriter(fileStream);
        binary.Write(data);
        fileStream.Close();
    }
}
