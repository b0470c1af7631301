/*
 * Draws the orbit of the parent system object as a line mesh, once per camera in PostCameraUpdate.
 * Each pass decides whether the line should show and eases a per-camera alpha toward a target. The
 * checks are the global setting, the animation state, doRender, suppression and a too-close test.
 * Only above a small alpha does it rebuild the path: it fits an orbit to the parent's position and
 * velocity relative to its own parent. It then samples that orbit as an ellipse, parabola or
 * hyperbola into paired vertices and hands them to the LineMesh. Settings come from XML attributes
 * through the static and instance Parse methods.
 */
using System;
using System.Linq;
using UnityEngine;
using Explorer;
using Explorer.Camera;
using Explorer.ResourceLoader;
using Common.Xml;
using Explorer.Animation;
using Common.Time;
using EcmaScript;

namespace Explorer.Objects
{
  public class OrbitLine : Component
  {
    /// <summary>
    /// Number of sampled points; vertices and colors hold two entries per point, so their length
    /// must stay segments * 2.
    /// </summary>
    private int _segments = 90;

    [ExposedMember]
    public int segments
    {
      get { return _segments; }
      // Reallocates both arrays to match the new count; the old contents are dropped and refilled
      // on the next visible pass.
      set { _segments = value; this.vertices = new Vector3[value * 2]; this.colors = new Color[this.vertices.Length]; }
    }

    public float period = 10.0f;
    [ExposedMember]
    public string orbitType = "spice";

    [ExposedMember]
    public float maxAlpha = 0.4f;
    [ExposedMember]
    public float thickness = 1.0f;
    [ExposedMember]
    public float fadeSpeed = 10.0f;
    [ExposedMember]
    public Color color = Color.white;
    [ExposedMember]
    public float viewDistanceFactor = 80.0f;

    /// <summary>
    /// Fade alpha per camera; in stereo the right eye reads and writes through its partner, so both
    /// eyes share one value.
    /// </summary>
    private DependentState<float> alpha;

    [ExposedMember]
    public bool neverSuppress = false;

    [ExposedMember]
    public bool onlyOrbitParent = false;

    [ExposedMember]
    public bool neverTooClose = false;

    [ExposedMember]
    public KeplerianOrbit keplerianOrbit
    {
      get { return this.orbit.keplerianOrbit; }
      set { this.orbit.keplerianOrbit = value; }
    }

    [ExposedMember]
    public double parentMass = 0.0;

    /// <summary>
    /// Fitted again from the relative state vector on every visible pass; dropped on dispose.
    /// </summary>
    private OsculatingOrbit orbit;

    /// <summary>
    /// Recomputed on every visible pass as the parent's parent, or the parent itself when it has
    /// none.
    /// </summary>
    private WeakSystemObject _orbitParent;
    private SystemObject orbitParent { get { return _orbitParent; } set { _orbitParent = value; } }

    private LineMesh lineMesh;
    private Vector3[] vertices;
    private Color[] colors;

    public OrbitLine(SystemObject parent, string id, int segments)
      : base(parent, id)
    {
      this._segments = segments;
      this.alpha = new DependentState<float>(0.0f);
      this.orbit = new OsculatingOrbit();
      this.lineMesh = new LineMesh(parent, id);
      // Two vertices per segment, one for each end, so the line is a list of separate segments.
      // Setting segments sizes them again.
      this.vertices = new Vector3[segments * 2];
      this.colors = new Color[this.vertices.Length];
    }

    public override string TypeName() { return "OrbitLine"; }

    /// <summary>
    /// The function called by DeserializationFactory after serialized data is found.
    /// </summary>
    /// <param name="rootElem">The root of a new subtree of Xml which contains data for this object and its descendants.</param>
    public static OrbitLine Parse(XmlElement rootElem, SystemObject parentSystemObject)
    {
      string id = XmlParser.ParseStringAttribute("id", rootElem, string.Empty);
      int segments = XmlParser.ParseIntAttribute("segments", rootElem, 90);
      
      // Creates nothing and returns null when there is no parent system object or fewer than four
      // segments, e.g. segments="3".
      if ((parentSystemObject != null) && (segments > 3))
      {
        OrbitLine orbitLine = new OrbitLine(parentSystemObject, id, segments);
        orbitLine.Parse(rootElem);

        return orbitLine;
      }
      return null;
    }

    public override void Parse(XmlElement rootElem)
    {
      if (rootElem != null)
      {
        this.color = XmlParser.ParseColorAttribute("color", rootElem, this.color);
        this.maxAlpha = XmlParser.ParseFloatAttribute("maxAlpha", rootElem, this.maxAlpha);
        this.fadeSpeed = XmlParser.ParseFloatAttribute("fadeSpeed", rootElem, this.fadeSpeed);

        this.neverSuppress = XmlParser.ParseBoolAttribute("neverSuppress", rootElem, this.neverSuppress);
        this.onlyOrbitParent = XmlParser.ParseBoolAttribute("onlyOrbitParent", rootElem, this.onlyOrbitParent);
        this.neverTooClose = XmlParser.ParseBoolAttribute("neverTooClose", rootElem, this.neverTooClose);
        this.parentMass = XmlParser.ParseDoubleAttribute("parentMass", rootElem, this.parentMass);

        // Unlike the other attributes, orbitType and period fall back to the literal defaults
        // rather than their current values when the attribute is absent.
        this.orbitType = XmlParser.ParseStringAttribute("orbitType", rootElem, "spice");
        this.period = XmlParser.ParseFloatAttribute("period", rootElem, 10.0f);

        this.viewDistanceFactor = XmlParser.ParseFloatAttribute("viewDistanceFactor", rootElem, this.viewDistanceFactor);

        base.Parse(rootElem);
      }
    }

    protected override void Dispose(bool disposing)
    {
      if (!disposed && disposing)
      {
        // Only references are dropped here; the base call then sets the disposed flag.
        orbitParent = null;
        this.alpha = null;
        this.orbit = null;
      }

      base.Dispose(disposing);
    }

    public override void PostCameraUpdate(Camera.Camera explorerCamera)
    {
      // In stereo the right eye uses its partner camera as the key for the shared alpha.
      Camera.Camera thisCam = explorerCamera.isUsingStereoscopic && !explorerCamera.isLeftEye ? explorerCamera.stereoPartner : explorerCamera;
      float dt = DeltaTimeManager.dt;

      bool doShow = explorerCamera.settings.doShowOrbitLines;

      if (!this.parent.animationIsActive)
        doShow = false;

      if (!this.doRender || this.parent.isSuppressed[explorerCamera])
        doShow = false;

      // Hides the line when zoomed in close. Distance times tan(half field of view) is half the
      // visible extent at the object's range. The threshold is the larger of localPosition
      // magnitude / 1e4 and objectRadius times viewDistanceFactor, e.g. radius 1 and factor 80
      // hide it once that half extent is 80 or less.
      if (!this.neverTooClose && (this.parent.realDistance[explorerCamera] * Mathf.Tan(explorerCamera.fieldOfView / 2f * Mathf.Deg2Rad) <= Math.Max(this.parent.localPosition.magnitude / 1e4, this.parent.objectRadius * this.viewDistanceFactor)))
        doShow = false;

      float tempAlpha = this.alpha[thisCam];

      // The line fades in when the checks pass or neverSuppress is set; highlighted or selected
      // approachable parents then fade toward full opacity.
      if (doShow || this.neverSuppress)
      {
        // do fade logic
        if (false == this.parent.isUnapproachable && (this.parent.isHighlighted[thisCam] || SelectionManager.Get().selected == this.parent))
          tempAlpha = Mathf.Lerp(tempAlpha, 1.0f, this.fadeSpeed * dt);
        else
        {
          // Other parents fade toward maxAlpha times the application multiplier, and
          // unapproachable ones are dimmed further by the camera's disabledAlphaModifier.
          float muliplier = Application._maxAlphaMultiplier;
          if (this.parent.isUnapproachable)
            tempAlpha = Mathf.Lerp(tempAlpha, maxAlpha * muliplier * explorerCamera.settings.disabledAlphaModifier, this.fadeSpeed * dt);
          else
            tempAlpha = Mathf.Lerp(tempAlpha, maxAlpha * muliplier, this.fadeSpeed * dt);
        }
      }
      else
      {
        // Lerp by fadeSpeed*dt closes a fixed share of the remaining gap each pass: fadeSpeed 10
        // at dt 0.016 closes 16%, so alpha only nears zero and the 0.01 cutoff below ends the
        // fade.
        tempAlpha = Mathf.Lerp(tempAlpha, 0.0f, this.fadeSpeed * dt);
      }

      // Below 0.01 the mesh is disabled and no orbit is computed, so a faded-out line does no
      // geometry work.
      if (tempAlpha > 0.01f)
      {
        this.orbitParent = (parent.parent != null ? parent.parent : parent);

        if (null == orbitParent)
        {
          this.lineMesh.enabled = false;
          return;
        }
        else
          this.lineMesh.enabled = true;

        // For the keplerian orbit type with an orbit supplied, its eccentricity is copied in and
        // the sampling below reads from it.
        if (keplerianOrbit != null && orbitType == "keplerian")
        {
          this.orbit.eccentricity = keplerianOrbit.eccentricity;
          this.orbit.isKeplerian = true;
        }
        // Position and velocity are taken relative to the orbit parent; the central mass is
        // parentMass when positive, otherwise the orbit parent's objectMass.
        orbit.UpdateFromStateVector(parent.worldPosition - orbitParent.worldPosition,
                                    parent.worldVelocity - orbitParent.worldVelocity,
                                    (parentMass > 0.0 ? parentMass : orbitParent.objectMass));

        if (orbit.isValid)
        {
          // The fade alpha is written into the color field itself, and each vertex color below
          // scales it further.
          this.color.a = tempAlpha;
          Vector3d parentCenter = orbitParent.worldPosition;

          if (orbit.isCircular || orbit.isElliptical)
          {
            for (var i = 0; i < this._segments; i++)
            {
              // Cosine spacing puts more points near both ends of the sweep, which starts at
              // orbit.theta and runs to just under 2π past it. For 90 segments, i = 9 lands (1 -
              // cos(0.1π))·π ≈ 0.155 rad past theta instead of the uniform 0.628.
              double t = ((1.0 - System.Math.Cos((double)i / (double)this._segments * Math.PI)) * Math.PI) + this.orbit.theta;

              // Vertices are relative to the parent's world position: the orbit parent's offset
              // plus the radial vector from the orbit parent to the sampled point.
              Vector3d v = orbitParent.worldPosition - parent.worldPosition;
              float f;
              if (orbitType == "keplerian")
              {
                v += orbit.EllipticalRadialVectorFromKeplerianOrbit(keplerianOrbit, t);
                f = (float)i / (float)this._segments;
              }
              else
              {
                v += orbit.EllipticalRadialVectorFromGeometricAngle(t);
                f = (float)i / (float)this._segments;
              }

              // Point i goes to slot 2i and is copied into slot 2i-1, so slots 2k and 2k+1 hold
              // the two ends of segment k, from point k to point k+1.
              this.vertices[i * 2] = v;

              this.colors[i * 2] = this.color;
              // Alpha ramps from 0.4 of the color at i = 0 to almost full at the last point, e.g.
              // i = 45 of 90 gives 0.7.
              this.colors[i * 2].a *= (f * 0.6f + 0.4f);

              if (i > 0)
              {
                this.vertices[i * 2 - 1] = this.vertices[i * 2];
                this.colors[i * 2 - 1] = this.colors[i * 2];
              }
            }
            // The final slot joins the last point back to point 0 at the color's full alpha.
            this.vertices[this._segments * 2 - 1] = this.vertices[0];
            this.colors[this._segments * 2 - 1] = this.color;
          }
          else if (orbit.isParabolic)
          {
            // Parabolic sweep: angles step evenly by 2π/segments from 0, the first point is nudged
            // by a tiny fraction of a step, and alpha ramps up from 0 at the first point.
            double dAngle = 2.0 * Math.PI / this._segments;
            double angle = 0.0;
            for (int segmentIndex = 0; segmentIndex < this._segments; ++segmentIndex)
            {
              Vector3d v = orbitParent.worldPosition - parent.worldPosition;

              if (segmentIndex == 0)
                v += orbit.ParabolicRadialVectorFromGeometricAngle(angle + dAngle * 1e-5);
              else if (segmentIndex == this._segments)
                v += orbit.ParabolicRadialVectorFromGeometricAngle(angle - dAngle * 1e-5);
              else
                v += orbit.ParabolicRadialVectorFromGeometricAngle(angle);

              this.vertices[segmentIndex * 2] = v;

              this.colors[segmentIndex * 2] = this.color;
              this.colors[segmentIndex * 2].a *= (float)segmentIndex / (float)this._segments;

              if (segmentIndex > 0)
              {
                this.vertices[segmentIndex * 2 - 1] = this.vertices[segmentIndex * 2];
                this.colors[segmentIndex * 2 - 1] = this.colors[segmentIndex * 2];
              }
              angle += dAngle;
            }
            this.vertices[this._segments * 2 - 1] = this.vertices[0];
            this.colors[this._segments * 2 - 1] = this.color;
          }
          else if (orbit.isHyperbolic)
          {
            // Hyperbolic sweep starts at acos(1/e) and spans 2π minus twice that angle. For e = 2
            // it starts at π/3 and spans 4π/3, split evenly over the segments.
            double asymptoteAngle = System.Math.Acos(1.0 / orbit.eccentricity);
            double dAngle = (2.0 * Math.PI - 2 * asymptoteAngle) / this._segments;
            double angle = asymptoteAngle;
            for (int segmentIndex = 0; segmentIndex < this._segments; ++segmentIndex)
            {
              Vector3d v = orbitParent.worldPosition - parent.worldPosition;

              if (segmentIndex == 0)
                v += orbit.HyperbolicRadialVectorFromGeometricAngle(angle + dAngle * 1e-5);
              else if (segmentIndex == this._segments)
                v += orbit.HyperbolicRadialVectorFromGeometricAngle(angle - dAngle * 1e-5);
              else
                v += orbit.HyperbolicRadialVectorFromGeometricAngle(angle);

              this.vertices[segmentIndex * 2] = v;

              this.colors[segmentIndex * 2] = this.color;
              this.colors[segmentIndex * 2].a *= (float)segmentIndex / (float)this._segments;

              if (segmentIndex > 0)
              {
                this.vertices[segmentIndex * 2 - 1] = this.vertices[segmentIndex * 2];
                this.colors[segmentIndex * 2 - 1] = this.colors[segmentIndex * 2];
              }
              angle += dAngle;
            }
            this.vertices[this._segments * 2 - 1] = this.vertices[0];
            this.colors[this._segments * 2 - 1] = this.color;
          }
        }

        // Arrays are passed by ref; when the orbit is not valid they still hold the points from
        // the last pass that built them.
        this.lineMesh.SetVertices(ref this.vertices, ref this.colors);
        // Width is divided by the screen width, e.g. thickness 1 and multiplier 1 on 1920 pixels
        // give 3/1920 ≈ 0.0016.
        this.lineMesh.width = this.thickness * 3.0f * Application._ThicknessMultiplierForDome / Screen.width;

        this.lineMesh.PostCameraUpdate(explorerCamera);
      }
      else
      {
        this.lineMesh.enabled = false;
      }

      // Stored even when hidden, so the next pass resumes the fade from this value.
      this.alpha[thisCam] = tempAlpha;
    }

  }
}
