/*
 * Abstract base for scene objects. It gives subclasses empty virtual hooks to override: Update,
 * plus callbacks before and after the camera update, after rendering, after near rendering and at
 * the end of the frame. It also holds a script-exposed doRender flag that EnableRender and
 * DisableRender switch, and follows the standard dispose pattern. Overrides of Dispose(bool)
 * release their own references and then call this base, which sets the disposed flag once.
 */
using System;
using UnityEngine;
using Common;
using Common.Xml;
using Explorer.Camera;
using Explorer.Numerics;
using Explorer.Renderer;
using Explorer.Animation;
using EcmaScript;

namespace Explorer.Objects
{ 
  public abstract class Object : System.IDisposable
  {
    protected bool disposed = false;
    [ExposedMember]
    public bool doRender = true;

    protected Object()
    {

    }

    /// <summary>
    /// Parses the XmlElement being passed in and sets up class variables.
    /// </summary>
    public virtual void Parse(XmlElement rootElem)
    {

    }

    public virtual void Update()
    {

    }

    public virtual void PreCameraUpdate(Camera.Camera explorerCamera)
    {

    }

    public virtual void PostCameraUpdate(Camera.Camera explorerCamera)
    {

    }

    public virtual void PostRenderUpdate(Camera.Camera explorerCamera)
    {

    }

    public virtual void PostNearRenderUpdate(Camera.Camera explorerCamera)
    {

    }

    public virtual void EndOfFrameUpdate(Camera.Camera explorerCamera)
    {

    }

    /// <summary>
    /// Makes this object renderable...
    /// </summary>
    [ExposedFunction]
    public void EnableRender()
    {
      this.doRender = true;
    }

    /// <summary>
    /// Hides this object...
    /// </summary>
    [ExposedFunction]
    public void DisableRender()
    {
      this.doRender = false;
    }

    public void Dispose()
    {
      // An exception from any override of Dispose(bool) is logged and not rethrown, and
      // SuppressFinalize is then skipped.
      try
      {
        this.Dispose(true);
        System.GC.SuppressFinalize(this);
      }
      catch(System.Exception exc)
      {
        // Identifiable objects add their id to the message, e.g. "Failed to dispose of x, a
        // OrbitLine: ...".
        string objDescriptor = (this is Common.IIdentifiable) ? ((IIdentifiable)this).id + ", " : string.Empty;
        Console.Log("Failed to dispose of " + objDescriptor + "a " + this.GetType().Name + ": " + exc.ToString(), false);
      }
    }

    protected virtual void Dispose(bool disposing)
    {
      if(!this.disposed)
      {
        if(disposing)
        {

        } // dispose managed resources

        this.disposed = true;
      }
    }

    public bool isDisposed
    {
      get { return this.disposed; }
    }

  };
}
