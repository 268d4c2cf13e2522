/*
 * Captures the rendered screen into one reusable texture and can save that texture to the device
 * gallery; SavePhoto writes whatever the last TakePhoto captured.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using UnityEngine.SceneManagement;


public sealed class TakePhotoController : Singleton<TakePhotoController>
{
  private Texture2D _texture;



  void Awake()
  {
    // Sized to the screen once at Awake; every capture overwrites this same texture.
    _texture = new Texture2D(Screen.width, Screen.height, TextureFormat.ARGB32, false);
  }



  public override void OnDestroy()
  {
    if (_texture != null)
    {
      GameObject.Destroy(_texture);
    }

    _texture = null;

    base.OnDestroy();
  }



  public void TakePhoto(Action<Texture2D> onComplete)
  {
    StartCoroutine(RoutineTakePhoto(onComplete));
  }

  IEnumerator RoutineTakePhoto(Action<Texture2D> onComplete)
  {
    // Waiting for end of frame lets rendering finish before ReadPixels copies the screen; Apply
    // uploads the pixels.
    yield return new WaitForEndOfFrame();
    _texture.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
    _texture.Apply();

    yield return null;

    // The callback receives the shared texture, not a copy, so later captures change it.
    onComplete(_texture);
  }

  public void SavePhoto(Action onComplete = null)
  {
    var permission = NativeGallery.CheckPermission();

    if (permission == NativeGallery.Permission.ShouldAsk)
    {
      permission = NativeGallery.RequestPermission();
    }

    if (permission == NativeGallery.Permission.Granted)
    {
      var appTitle = Localisation.LocalisationController.instance.GetString("AppTitle");
      // File name is the app title, a hyphen, then a 12-hour timestamp with AM/PM designator.
      var fileName = string.Format("{1}-{0:yyyy-MM-dd_hh-mm-ss-tt}.png", DateTime.Now, appTitle);

      NativeGallery.SaveImageToGallery(_texture, appTitle, fileName, null);
    }

    // Invoked whether or not permission was granted.
    onComplete?.Invoke();
  }
}
