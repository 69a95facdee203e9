using System.IO;
using UnityEngine;

public class SaveTexture
{
    //if something has been chgange to make the functionality constant(will not be chanage in the future)
    //make it constant - unchangacle on the compile time
    public const int _heightInPixelsOfCertificate = 1488;// orignial 1536(certificare target size height in the PQ) - 48(5mm *96(pixl per inch / 2.54mm(inch to milimiter translatoin)

    //this func. will crop the image - from textueRender(tRenderText is mounted on the target camera herite from Pq)
    //then fill the crop with the white background
    //Finally save the process picture as a Png
    public static void Process(Texture2D aTexture, string filePath)
    {
        Texture2D tPhoto = new Texture2D(aTexture.width, aTexture.height, TextureFormat.ARGB32, false);
        // ReadPixels copies from the active render target, not from aTexture, which only supplies
        // the size.
        tPhoto.ReadPixels(new Rect(0, 0, aTexture.width, aTexture.height), 0, 0, false);
        tPhoto.Apply();
        // Pixel rows start at the bottom, so this keeps the top 1488 rows. A 1920-high capture
        // keeps rows 432 to 1919. The capture must be at least 1488 high.
        Color[] tCroppedPixels = tPhoto.GetPixels(0, tPhoto.height - _heightInPixelsOfCertificate, tPhoto.width, _heightInPixelsOfCertificate);

        Texture2D tCroppedTexture = new Texture2D(tPhoto.width, _heightInPixelsOfCertificate, TextureFormat.ARGB32, false);
        UnityEngine.Object.Destroy(tPhoto);
        tCroppedTexture.SetPixels(tCroppedPixels);
        // Only fully transparent pixels turn white; partly transparent ones keep their colour.
        tCroppedTexture = FillInClear(tCroppedTexture, Color.white);

        tCroppedTexture.Apply();
        byte[] tBytes = tCroppedTexture.EncodeToPNG();
        UnityEngine.Object.Destroy(tCroppedTexture);
        File.WriteAllBytes(filePath, tBytes);
    }

    /// <summary>
    /// Edits the given texture in place and returns it; the caller still has to Apply.
    /// </summary>
    public static Texture2D FillInClear(Texture2D tex2D, Color whatToFillWith)
    {
        for (int x = 0; x < tex2D.width; x++)
        {
            for (int y = 0; y < tex2D.height; y++)
            {
                if (tex2D.GetPixel(x, y) == Color.clear)
                {
                    tex2D.SetPixel(x, y, whatToFillWith);
                }
            }
        }
        return tex2D;
    }
}
