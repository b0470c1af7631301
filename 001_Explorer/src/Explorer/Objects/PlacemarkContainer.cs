/*
 * Keeps the text and image placemarks drawn on the parent body and updates their labels on each
 * camera pass. Placemarks store local positions divided by the parent's radius. The Vector2
 * overloads of AddTextPlacemark and AddImagePlacemark build these from a pair of angles in degrees
 * through the parent's reference ellipsoid. Activate and Deactivate switch every label at once,
 * while activeIndividualPlacemarkId lets PostCameraUpdate draw one placemark while the container
 * is inactive. Each placemark fades its own alpha from the label setting, an occlusion pick and
 * parent suppression. Mouse events run document scripts with the placemark's id bound as
 * placemarkId.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Explorer.Camera;
using Explorer.Objects;
using Explorer.Renderer;
using Explorer.Numerics;
using Explorer.Document;
using Explorer.ResourceLoader;
using Common.Time;
using Explorer.Animation;
using EcmaScript;

namespace Explorer.Objects
{
  /// <summary>
  /// Represents individual labels (thier symbol and text) in an open guid
  /// </summary>
  public class PlacemarkContainer : Component
  {
    /// <summary>
    /// Changed only by Activate and Deactivate; ForceHide switches labels off without touching it.
    /// </summary>
    bool _isActive = false;
    private List<TextPlacemark> textPlacemarks;
    public List<ImagePlacemark> imagePlacemarks;
    /// <summary>
    /// Empty means no single placemark is shown; Deactivate clears it, and PostCameraUpdate reads
    /// it only while the container is inactive.
    /// </summary>
    public string activeIndividualPlacemarkId = string.Empty;

    public PlacemarkContainer(SystemObject parent, string id)
      : base(parent, id)
    {
      this.textPlacemarks = new List<TextPlacemark>();
      this.imagePlacemarks = new List<ImagePlacemark>();
    }

    public override string TypeName() { return "PlacemarkContainer"; }

    public bool isActive
    {
      get { return this._isActive; }
      set
      {
        // Assigning the current value still reruns the label loop.
        if (value)
          this.Activate();
        else
          this.Deactivate();
      }
    }

    public void Activate()
    {
      this._isActive = true;
      // Text labels need both flags, one for the 2D and one for the 3D label; image labels have
      // only isActive.
      foreach (var placemark in this.textPlacemarks)
      {
        placemark.label.isActive = this._isActive;
        placemark.label.is3DActive = this._isActive;
      }
      foreach (var symbol in this.imagePlacemarks)
      {
        symbol.imageLabel.isActive = (this._isActive); 
      }

    }

    public void Deactivate()
    {
      this._isActive = false;
      this.activeIndividualPlacemarkId = string.Empty;
      foreach (var placemark in this.textPlacemarks)
      {
        placemark.label.isActive = this._isActive;
        placemark.label.is3DActive = this._isActive;
      }
      foreach (var symbol in this.imagePlacemarks)
      {
        symbol.imageLabel.isActive = (this._isActive); 
      }
    }

    /// <summary>
    /// Both components are converted from degrees to radians with altitude 0. The body-centred
    /// result is divided by objectRadius so PostCameraUpdate can scale it back by the same radius.
    /// Returns null and adds nothing when the parent has no spheroid body.
    /// </summary>
    public TextPlacemark AddTextPlacemark(string id, Vector2 location, string text, Document.Document parentDocument, string onClickScriptId, string onHoverScriptId, string onHoverExitScriptId)
    {
      BaseSpheroidBody body = this.parent.GetSpheroidBody();
      if(body != null)
      {
        Vector3d position = body.referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d((double)(location.x * Mathf.Deg2Rad), (double)(location.y * Mathf.Deg2Rad), 0.0)) / this.parent.objectRadius;
        return this.AddTextPlacemark(id, (Vector3)position, text, parentDocument, onClickScriptId, onHoverScriptId, onHoverExitScriptId);
      }
      return null;
    }

    public TextPlacemark AddTextPlacemark(string id, Vector3 location, string text, Document.Document parentDocument, string onClickScriptId, string onHoverScriptId, string onHoverExitScriptId)
    {
      // The label starts in the container's current active state; ids are not checked for
      // duplicates, and lookups return the first match.
      TextPlacemark newPlacemark = new TextPlacemark(id, text, location, parentDocument, onClickScriptId, onHoverExitScriptId);
      newPlacemark.label.isActive = this._isActive;
      this.textPlacemarks.Add(newPlacemark);

      return newPlacemark;
    }

    public ImagePlacemark AddImagePlacemark(string id, Vector2 location, Document.Document parentDocument, string onClickScriptId, string onHoverScriptId, string onHoverExitScriptId)
    {
      BaseSpheroidBody body = this.parent.GetSpheroidBody();
      if(body != null)
      {
        Vector3d position = body.referenceEllipsoid.CentricLatLonAltToCentricVector(new Vector3d((double)(location.x * Mathf.Deg2Rad), (double)(location.y * Mathf.Deg2Rad), 0.0)) / this.parent.objectRadius;
        return this.AddImagePlacemark(id, (Vector3)position, parentDocument, onClickScriptId, onHoverScriptId, onHoverExitScriptId);
      }
      return null;
    }

    public ImagePlacemark AddImagePlacemark(string id, Vector3 location, Document.Document parentDocument, string onClickScriptId, string onHoverScriptId, string onHoverExitScriptId)
    {
      ImagePlacemark symbol = new ImagePlacemark(id, location, parentDocument, onClickScriptId, onHoverScriptId, onHoverExitScriptId);  
      // Image labels start inactive whatever the container state; PostCameraUpdate switches them
      // on when it draws them.
      symbol.imageLabel.isActive = false;
      this.imagePlacemarks.Add(symbol);
      return symbol;
    }

    public override void ForceHide()
    {
      // Labels are hidden but _isActive is kept, so the next PostCameraUpdate on an active
      // container shows them again; one log line is written per text placemark.
      foreach (var placemark in this.textPlacemarks)
      {
        placemark.label.isActive = false;
        Console.Log("force hide!", false);
      }
      foreach (var symbol in this.imagePlacemarks)
      {
        symbol.imageLabel.isActive = false;
      }
    }

    public override void PostCameraUpdate(Camera.Camera explorerCamera)
    {
      // Read once per camera and passed to every placemark, so each fades out while the parent
      // suppresses its children.
      bool parentIsSuppressingChildren = this.parent.isSuppressingChildren[explorerCamera];
      if (!this.doRender)
      {
        // Placemarks still get their update with labels off, so the fade and the label's manual
        // update keep running.
        foreach (var placemark in this.textPlacemarks)
        {
          placemark.label.isActive = false;
          placemark.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);
        }

        foreach (var symbol in this.imagePlacemarks)
        {
          symbol.imageLabel.isActive = false;
          symbol.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);
        }
      }
      else if (this._isActive)
      {
        UnityEngine.Camera primaryCamera = Application.Get().primaryCamera;

        foreach (var placemark in this.textPlacemarks)
        {
          placemark.label.isActive = true;
          placemark.label.is3DActive = true;
          // 3D position: the stored local position rotated by the parent's transform, scaled back
          // by objectRadius and added to the parent's world position.
          placemark.label.position = this.parent.worldPosition + (Vector3d)(this.parent.transform.TransformDirection(placemark.localPos) * this.parent.objectRadius);

          if (this.parent != null)
          {
            // In sphere view mode the label is oriented from the body's centre and up axis;
            // otherwise it is mirrored and oriented from the camera.
            if (SettingsManager.Get().viewMode == SettingsManager.ViewMode.SPHERE)
            {
              placemark.label.originPosition = this.parent.worldPosition;
              placemark.label.originUp = this.parent.gameObject.transform.up;
            }
            else
            {
              placemark.label.flipX = true;
              placemark.label.originPosition = explorerCamera.position;
              placemark.label.originUp = explorerCamera.transform.up;
            }
          }

          // Viewport coordinates come from the primary camera whichever camera is being updated; z
          // is the depth that the occlusion test compares against.
          placemark.label.normalizedScreenPosition = primaryCamera.WorldToViewportPoint(this.parent.transform.TransformPoint(placemark.localPos));
          // An attached image placemark shifts the text right by half the image width and up by 2.
          // The reference is then cleared, so this happens once and the offset does not grow on
          // later passes.
          if (placemark.imagePlacemark != null)
          {
            placemark.label.offset += new Vector2(placemark.imagePlacemark.pixelSize.x/2, 2.0f);
            placemark.imagePlacemark = null;
          }
          placemark.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);
        }

        foreach (var symbol in this.imagePlacemarks)
        {
          symbol.imageLabel.isActive = true;

          symbol.imageLabel.normalizedScreenPosition = primaryCamera.WorldToViewportPoint(this.parent.transform.TransformPoint(symbol.localPos));
          // The pixel offset becomes a viewport fraction, e.g. 19.2 pixels on a 1920-wide screen
          // adds 0.01.
          symbol.imageLabel.normalizedScreenPosition += new Vector3(symbol.offset.x / Screen.width, symbol.offset.y / Screen.height, 0);
          symbol.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);

        }

      }else if(this.activeIndividualPlacemarkId != string.Empty)
      {
          // With the container inactive, only placemarks with the matching id are drawn; a text
          // and an image placemark sharing that id are both shown.
          UnityEngine.Camera primaryCamera = Application.Get().primaryCamera;

          var placemark = this.GetTextPlacemarkById(this.activeIndividualPlacemarkId);
          if (placemark != null)
          {
            placemark.label.isActive = true;
            placemark.label.is3DActive = true;
            placemark.label.position = this.parent.worldPosition + (Vector3d)(this.parent.transform.TransformDirection(placemark.localPos) * this.parent.objectRadius);

            if (this.parent != null)
            {
              if (SettingsManager.Get().viewMode == SettingsManager.ViewMode.SPHERE)
              {
                placemark.label.originPosition = this.parent.worldPosition;
                placemark.label.originUp = this.parent.gameObject.transform.up;
              }
              else
              {
                placemark.label.flipX = true;
                placemark.label.originPosition = explorerCamera.position;
                placemark.label.originUp = explorerCamera.transform.up;
              }
            }

            placemark.label.normalizedScreenPosition = primaryCamera.WorldToViewportPoint(this.parent.transform.TransformPoint(placemark.localPos));
            if (placemark.imagePlacemark != null)
            {
              // In this branch the shift is horizontal only.
              placemark.label.offset += new Vector2(placemark.imagePlacemark.pixelSize.x / 2, 0.0f);
              placemark.imagePlacemark = null;
            }
            placemark.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);
          }

          var symbol = this.GetImagePlacemarkById(this.activeIndividualPlacemarkId);
          if (symbol != null)
          {
            symbol.imageLabel.isActive = true;

            symbol.imageLabel.normalizedScreenPosition = primaryCamera.WorldToViewportPoint(this.parent.transform.TransformPoint(symbol.localPos));
            symbol.imageLabel.normalizedScreenPosition += new Vector3(symbol.offset.x / Screen.width, symbol.offset.y / Screen.height, 0);
            symbol.PostCameraUpdate(explorerCamera, parentIsSuppressingChildren);
          }
      }
    }

    public void DestroyPlacemark(string id)
    {
      // Both lists are searched because one id may name both a text and an image placemark. Only
      // the first match in each list is removed and disposed, and an unknown id changes nothing.
      TextPlacemark currMarker = this.GetTextPlacemarkById(id);
      ImagePlacemark currSymbol = this.GetImagePlacemarkById(id);
      if (currMarker != null)
      {
        textPlacemarks.Remove(currMarker);
        currMarker.Dispose();
      }
      if(currSymbol != null)
      {
        imagePlacemarks.Remove(currSymbol);
        currSymbol.Dispose();
      }
    }

    protected static bool IsNotOccluded(Camera.Camera explorerCamera, Vector3 normalizedScreenPosition)
    {
      bool isNotOccluded = true;

      Vector3 placemarkHitPoint;
      SystemObject placemarkHitSystemObject;
      // Picks the scene at the placemark's viewport point; with no hit the placemark counts as
      // visible.
      bool placemarkWasHit = explorerCamera.ViewportPick(normalizedScreenPosition, false, out placemarkHitPoint, out placemarkHitSystemObject);

      if (placemarkWasHit)
      {
        // Visible only if the hit point's magnitude exceeds the viewport depth, e.g. depth 100 and
        // a hit at magnitude 80 means something lies in front.
        isNotOccluded = (placemarkHitPoint.magnitude > normalizedScreenPosition.z);
      }

      return isNotOccluded;
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposed && disposing)
      {
        // Each placemark disposes its own label; both lists are then set to null.
        if (this.textPlacemarks != null)
        {
          foreach (var placemark in this.textPlacemarks)
          {
            placemark.Dispose();
          }
        }

        if (this.imagePlacemarks != null)
        {
          foreach (var symbol in this.imagePlacemarks)
          {
            symbol.Dispose();
          }
        }

        this.textPlacemarks = null;
        this.imagePlacemarks = null;
      }

      base.Dispose(disposing);
    }

    /// <summary>
    /// gets a single textPlacemark for use in external scripts (passed into a script as a variable)
    /// </summary>
    public TextPlacemark GetTextPlacemarkById(string thisId)
    {
      // Linear search returning the first placemark with that id, or null.
      for (int i = 0; i < this.textPlacemarks.Count; ++i)
        if (this.textPlacemarks[i].id == thisId)
          return this.textPlacemarks[i];

      return null;
    }
    /// <summary>
    /// Gets a single ImagePlacemark for use in external scripts (passed into a script as variable);
    /// </summary>
    public ImagePlacemark GetImagePlacemarkById(string thisId)
    {
      for (int i = 0; i < this.imagePlacemarks.Count; ++i)
        if (this.imagePlacemarks[i].id == thisId)
          return this.imagePlacemarks[i];

      return null;
    } 

    /// <summary>
    /// TextPlacemark
    /// </summary>
    public class TextPlacemark : IDisposable
    {
      public Label label;
      public Vector3 localPos = Vector3.zero;
      /// <summary>
      /// Set when the text sits beside an image; the container's PostCameraUpdate reads it once for
      /// an offset and then clears it.
      /// </summary>
      public ImagePlacemark imagePlacemark = null;
      public WeakDocument parentDocument; //a reference to the overarching data structure with the instruction
      public string onClickScriptId;

      protected bool disposed = false;
      public float maxAlpha = 1.0f;

      private string _id = string.Empty;
      public string id { get { return this._id; } }

      public TextPlacemark(string id, string text, Vector3 localPos, Document.Document inParentDocument, string onClickScriptId, string onHoverExitScriptId)
      {
        this._id = id;
        this.label = new Label(text);
        this.label.displayText = text;
        // Routes the label's mouse-over callback to this placemark so a click can run its script.
        this.label.onMouseOverDelegate = this.OnMouseOver;
        this.localPos = localPos;
        this.parentDocument = inParentDocument;
        this.onClickScriptId = onClickScriptId;
      }

      public void OnMouseOver(Camera.Camera explorerCamera)
      {
        // The click script runs only while mouse button 0 is down, with this placemark's id bound
        // as placemarkId.
        if(InputManager.Get().mouseButtonDown[0])
        {
          Document.Helper.ExecuteScriptWithVariable(this.onClickScriptId, this.parentDocument, "placemarkId", this.id);
        }
      }

      public void PostCameraUpdate(Camera.Camera explorerCamera, bool parentIsSuppressingChildren)
      {
        // Only the main camera computes the fade; other cameras just run the label's manual
        // update.
        if (explorerCamera.id == "main")
        {
          float dt = DeltaTimeManager.dt;

          // Shown when labels are enabled, nothing is picked in front of it and the parent is not
          // suppressing children.
          bool doShow = explorerCamera.settings.doShowLabels && PlacemarkContainer.IsNotOccluded(explorerCamera, this.label.normalizedScreenPosition) && !parentIsSuppressingChildren;

          // Alpha is read back from the label's material and eased by 10*dt toward maxAlpha or 0,
          // e.g. dt 0.02 closes 20% of the gap. It is written back through label.color, with scale
          // fixed at 250.
          Color color = this.label.guiText.material.color;
          float alpha = color.a;
          if (doShow)
            alpha = Mathf.Lerp(alpha, this.maxAlpha, 10 * dt);
          else
            alpha = Mathf.Lerp(alpha, 0.0f, 10 * dt);

          this.label.scale = 250;
          this.label.color = new Color(color.r, color.g, color.b, alpha);
        }

        label.ManualUpdate(explorerCamera);
      }

      #region IDisposable Members

      public void Dispose()
      {
          this.Dispose(true);
          System.GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Disposes the label once and drops the document reference; later calls do nothing.
      /// </summary>
      protected void Dispose(bool disposing)
      {
        if (!disposed)
        {
          if (disposing)
          {
            this.label.Dispose();
            this.parentDocument = null;
          }

          disposed = true;
        }
      }
      #endregion
    }

    /// <summary>
    /// ImagePlacemark
    /// </summary>
    public class ImagePlacemark : IDisposable
    {
      public ImageLabel imageLabel;
      public Vector3 localPos = Vector3.zero;
      public Document.WeakDocument parentDocument; //a reference to the overarching data structure with the instruction
      public string onClickScriptId;
      public string onHoverScriptId;
      public string onHoverExitScriptId;

      protected bool disposed = false;
      public float maxAlpha = 1.0f;
      /// <summary>
      /// Extra screen offset in pixels, added after projection in PostCameraUpdate.
      /// </summary>
      public Vector3 offset = Vector3.zero;

      private string _id = string.Empty;
      public string id { get { return this._id; } }
      private string _textureId = string.Empty;
      public string textureId { get { return this._textureId; } set { this._textureId = value; } }

      /// <summary>
      /// Forwards to the image label; a text placemark beside this image reads it for its own
      /// offset.
      /// </summary>
      public Vector2 pixelSize { get { return this.imageLabel.pixelSize; } set { this.imageLabel.pixelSize = value; } }

      public ImagePlacemark(string id, Vector3 localPos, Document.Document inParentDocument, string onClickScriptId, string onHoverScriptId, string onHoverExitScriptId = "")
      {
        this._id = id;
        this.imageLabel = new ImageLabel();
        this.localPos = localPos;
        this.imageLabel.onMouseOverDelegate = this.OnMouseOver;
        this.imageLabel.onMouseOutDelegate = this.OnMouseOut;
        this.parentDocument = inParentDocument;
        this.onClickScriptId = onClickScriptId;
        this.onHoverScriptId = onHoverScriptId;
        this.onHoverExitScriptId = onHoverExitScriptId;
      }

      public void OnMouseOver(Camera.Camera explorerCamera)
      {
        // Clearing mouseOut lets the exit script run again on the next mouse-out.
        this.imageLabel.mouseOut = false;
        // With button 0 down the click script runs, otherwise the hover script; both get this id
        // as placemarkId.
        if (InputManager.Get().mouseButtonDown[0])
        {
          Document.Helper.ExecuteScriptWithVariable(this.onClickScriptId, this.parentDocument, "placemarkId", this.id);
        }
        else
        {
          Document.Helper.ExecuteScriptWithVariable(this.onHoverScriptId, this.parentDocument, "placemarkId", this.id);
        }
      }

      public void OnMouseOut(Camera.Camera explorerCamera)
      {
        // Runs the exit script once per hover: it needs a non-empty script id and a prior
        // OnMouseOver, and setting mouseOut makes repeated mouse-out calls do nothing.
        if(this.onHoverExitScriptId != string.Empty && !this.imageLabel.mouseOut)
        { 
          this.imageLabel.mouseOut = true;
          Document.Helper.ExecuteScriptWithVariable(this.onHoverExitScriptId, this.parentDocument, "placemarkId", this.id);
        }
      }

      public void PostCameraUpdate(Camera.Camera explorerCamera, bool parentIsSuppressingChildren)
      {
        // Same 10*dt fade as the text placemark, but run for every camera and applied to the GUI
        // texture colour.
        float dt = DeltaTimeManager.dt;

        bool doShow = explorerCamera.settings.doShowLabels && PlacemarkContainer.IsNotOccluded(explorerCamera, this.imageLabel.normalizedScreenPosition) && !parentIsSuppressingChildren;

        Color color = this.imageLabel.guiTexture.color;
        float alpha = color.a;
        if (doShow)
          alpha = Mathf.Lerp(alpha, this.maxAlpha, 10 * dt);
        else
          alpha = Mathf.Lerp(alpha, 0.0f, 10 * dt);

        this.imageLabel.guiTexture.color = new Color(color.r, color.g, color.b, alpha);
      }

      #region IDisposable Members

      public void Dispose()
      {
          this.Dispose(true);
          System.GC.SuppressFinalize(this);
      }

      /// <summary>
      /// Disposes the image label once and drops the document reference; later calls do nothing.
      /// </summary>
      protected void Dispose(bool disposing)
      {
        if (!disposed)
        {
          if (disposing)
          {
            this.imageLabel.Dispose();
            this.parentDocument = null;
          }

          disposed = true;
        }
      }
    }
    #endregion
  }

}
