// Stand-in for the NativeGallery plugin: the phone's gallery is the folder
// Application.persistentDataPath/Gallery/<album>/, and the permission is the host's setting.
using System;
using System.IO;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission { Denied = 0, Granted = 1, ShouldAsk = 2 }

    public delegate void MediaSaveCallback(string error);

    // Stand-in only: whether the user grants the gallery permission when asked (host: --deny gallery).
    public static bool permissionGranted = true;

    private static bool _asked;

    public static Permission CheckPermission() =>
        !_asked ? Permission.ShouldAsk : permissionGranted ? Permission.Granted : Permission.Denied;

    public static Permission RequestPermission()
    {
        _asked = true;
        Debug.Log("[NativeGallery] permission " + (permissionGranted ? "granted" : "denied"));
        return CheckPermission();
    }

    public static Permission SaveImageToGallery(Texture2D image, string album, string filename, MediaSaveCallback callback = null)
    {
        var permission = RequestPermission();
        if (permission != Permission.Granted)
        {
            callback?.Invoke("Permission not granted");
            return permission;
        }
        try
        {
            string folder = Path.Combine(Application.persistentDataPath, "Gallery", album);
            Directory.CreateDirectory(folder);
            // as the plugin does, a name without the image's extension gets ".png"
            string path = Path.Combine(folder, filename.EndsWith(".png") ? filename : filename + ".png");
            File.WriteAllBytes(path, image.EncodeToPNG());
            Debug.Log("[NativeGallery] saved " + path);
            callback?.Invoke(null);
        }
        catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
        {
            callback?.Invoke(e.Message);
        }
        return permission;
    }
}
