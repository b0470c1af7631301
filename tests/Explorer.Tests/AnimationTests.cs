using System;
using System.IO;
using EcmaScript;
using Explorer.Animation;
using Explorer.Objects;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	using Document = Explorer.Document.Document;

	/// <summary>
	/// Starts the application the way the host does, once per process; builds scenes from
	/// scene definitions and drives frames with the clock stopped at a chosen time.
	/// </summary>
	static class AnimationStart
	{
		/// <summary>
		/// Loads the scene as the host option --SetSceneDefinition does, stops the clock at time
		/// and runs frames until the object lastId is built (and a few more).
		/// </summary>
		public static void Scene(string name, string sceneXml, double time, string lastId)
		{
			TestProgram.Start();
			string path = Path.Combine(Path.GetTempPath(), name + "-" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(path, "<scene>" + sceneXml + "</scene>");
			Application.Get().clock.timeRate = 0;
			Application.Get().clock.time = time;
			Application.Get().SetSceneDefinition(path);
			TestProgram.Frames(() => Application.Get().GetObjectById(lastId) != null);
			for (int i = 0; i < 3; i++) PlayerLoop.RunFrame();
		}

		public static SystemObject Get(string id) { return Application.Get().GetObjectById(id); }
	}

	public class AnimationTests
	{
		[Fact]
		public void KeplerianOrbitPutsBodyOnItsEllipseAtTheClocksTime()
		{
			AnimationStart.Scene("kepler", "<systemObject id='animK-sun'><systemObject id='animK-comet'>"
				+ "<keplerianOrbit tJD='2451545.0' aAU='1' e='0.5' iDeg='10' nodeDeg='30' periDeg='45' nDegDay='1'/></systemObject></systemObject>", 0, "animK-comet");
			SystemObject comet = AnimationStart.Get("animK-comet");
			KeplerianOrbit orbit = (KeplerianOrbit)comet.animationSources[0];
			double a = 1.49598e8, e = 0.5;
			// Periapsis at the epoch: a(1 - e) from the focus, where CalculatePositionAtTime puts it.
			Assert.Equal(a * (1 - e), comet.localPosition.magnitude, 1e-6 * a);
			Assert.Equal(0d, (orbit.CalculatePositionAtTime(0) - comet.localPosition).magnitude, 1e-3);
			// Later, on the ellipse: r = a(1 - e^2) / (1 + e cos(true anomaly)).
			Application.Get().clock.time = 20000;
			TestProgram.Frames(() => TimeManager.Get().time == 20000);
			PlayerLoop.RunFrame();
			Assert.Equal(0d, (orbit.CalculatePositionAtTime(20000) - comet.localPosition).magnitude, 1e-3);
			Assert.NotEqual(0d, orbit.trueAnomaly);
			Assert.Equal(a * (1 - e * e) / (1 + e * Math.Cos(orbit.trueAnomaly)), comet.localPosition.magnitude, 1e-6 * a);
		}

		[Fact]
		public void KeplerianOrbitCompareOffsetSearchEndsAfterOneTurnForAnUnreachableDistance()
		{
			AnimationStart.Scene("keplerFar", "<systemObject id='animF-sun'><systemObject id='animF-comet'>"
				+ "<keplerianOrbit tJD='2451545.0' aAU='1' e='0.5' nDegDay='1'/></systemObject></systemObject>", 0, "animF-comet");
			Document document = new Document("animF-doc", "animF-doc.xml");
			document.AddToDocument(new Script("far", "document.PutIdentifier('offset', orbit.CalculateCompareOffsetTime(1e12));"));
			System.Threading.Tasks.Task call = System.Threading.Tasks.Task.Run(() => Explorer.Document.Helper.ExecuteScriptWithVariable("far", document, "orbit", AnimationStart.Get("animF-comet").animationSources[0]));
			Assert.True(call.Wait(TimeSpan.FromSeconds(60)), "the search did not end");
			// One turn at 1 degree a day is 360 days, on a clock the orbit runs 60 times faster.
			Assert.InRange(Convert.ToDouble(document.GetIdentifier("offset")), 518400d, 518401d);
		}

		[Fact]
		public void AlignmentSourcesTurnTheirBodies()
		{
			AnimationStart.Scene("align", "<systemObject id='animR-root'>"
				+ "<systemObject id='animR-comet'><keplerianOrbit tJD='2451545.0' aAU='1' e='0.3' iDeg='20' nDegDay='1'/><orbitAlignment/></systemObject>"
				+ "<systemObject id='animR-look'><oneDegreeFreedomLook target='animR-target'/></systemObject>"
				+ "<systemObject id='animR-plane'><oneDegreeAlignPlane target='animR-target2'/></systemObject>"
				+ "<systemObject id='animR-orient'><orient><pointAtObject localVector='0,0,1' target='animR-target'/></orient></systemObject>"
				+ "</systemObject>"
				+ "<systemObject id='animR-target' position='10,5,0'/><systemObject id='animR-target2' position='3,4,0'/>"
				+ "<systemObject id='animR-t2' rotation='0,90,0'/>", 5000, "animR-t2");
			SystemObject comet = AnimationStart.Get("animR-comet");
			Assert.True(Vector3.Angle(comet.transform.forward, (Vector3)comet.localVelocity) < 0.1f);
			// About its parent's up axis only: facing the target's direction flattened onto the plane.
			Assert.True(Vector3.Angle(AnimationStart.Get("animR-look").transform.forward, Vector3.right) < 0.1f);
			// About its forward axis, until the plane across its right axis holds the target.
			SystemObject plane = AnimationStart.Get("animR-plane");
			TestProgram.Frames(() => Math.Abs(Vector3.Dot(plane.transform.right, new Vector3(0.6f, 0.8f, 0f))) < 1e-3f);
			Assert.True(Math.Abs(Vector3.Dot(plane.transform.right, new Vector3(0.6f, 0.8f, 0f))) < 1e-3f);
			Assert.True(Vector3.Angle(plane.transform.forward, Vector3.forward) < 0.1f);
			// Orient: its point action, then one a script adds (later actions win).
			SystemObject oriented = AnimationStart.Get("animR-orient");
			Assert.True(Vector3.Angle(oriented.transform.forward, new Vector3(10f, 5f, 0f)) < 0.1f);
			Document document = new Document("animR-doc", "animR-doc.xml");
			document.AddToDocument(new Script("add", "var z = application.GetObjectById('animR-plane').animationSources[0].rotationAxisVector;"
				+ " orient.AddAction('alignToObject', z, 'animR-t2', z);"));
			Explorer.Document.Helper.ExecuteScriptWithVariable("add", document, "orient", oriented.animationSources[0]);
			PlayerLoop.RunFrame();
			Assert.True(Vector3.Angle(oriented.transform.forward, AnimationStart.Get("animR-t2").transform.forward) < 0.1f);
		}

		[Fact]
		public void OneDegreeAlignPlaneTurnsTheShortWayToATargetOnTheNegativeSide()
		{
			AnimationStart.Scene("alignNeg", "<systemObject id='animN-plane'><oneDegreeAlignPlane target='animN-target'/></systemObject>"
				+ "<systemObject id='animN-target' position='3,4,0'/>", 0, "animN-target");
			// The target is 36.87 degrees short of the plane the other way about the forward axis.
			Assert.True(Vector3.Angle(AnimationStart.Get("animN-plane").transform.right, new Vector3(0.8f, -0.6f, 0f)) < 0.1f);
		}

		[Fact]
		public void OrbitAroundParentKeepsItsRadius()
		{
			AnimationStart.Scene("circle", "<systemObject id='animC-planet'><systemObject id='animC-moon'><orbitAroundParent radius='2' rotationPeriod='10'/></systemObject></systemObject>", 0, "animC-moon");
			SystemObject moon = AnimationStart.Get("animC-moon");
			foreach (double time in new double[] { 1, 2.5, 4, 7 })
			{
				Application.Get().clock.time = time;
				PlayerLoop.RunFrame();
				Assert.Equal(2d, moon.localPosition.magnitude, 1e-5);
			}
		}

		[Fact]
		public void LightTimeServerPlacesBodyFromTheServiceAnswer()
		{
			// The stand-in answers as an HTTP proxy on a free port of 127.0.0.1.
			using (LightTimeServer.Server service = new LightTimeServer.Server(0))
			{
				service.Start();
				System.Net.Http.HttpClient.DefaultProxy = new System.Net.WebProxy("http://127.0.0.1:" + service.port);
				AnimationStart.Scene("ltd", "<systemObject id='earth' position='1,2,3'/>"
					+ "<systemObject id='animL-probe'><lightTimeServer objectName='Moon'/></systemObject>"
					+ "<systemObject id='animL-lost'><lightTimeServer objectName='NoSuchCraft'/></systemObject>", 0, "animL-lost");
				SystemObject probe = AnimationStart.Get("animL-probe"), lost = AnimationStart.Get("animL-lost");
				Vector3d earth = AnimationStart.Get("earth").worldPosition;
				TestProgram.Frames(() => (probe.localPosition - earth).magnitude > 1);
				TestProgram.Frames(() => false);
				Vector3d offset = probe.localPosition - earth;
				Assert.Equal(384400d, offset.magnitude, 1e-3);
				// The declination along the celestial pole.
				Vector3d pole = new Vector3d(-0.3977769956231563d, 0.9174821315715176d, 0d);
				Assert.Equal(384400d * Math.Sin(-5 * Math.PI / 180), Vector3d.Dot(offset, pole), 1e-3);
				// An "Error" reply leaves the body where it was (at the Earth, with no offset yet).
				Assert.Equal(0d, (lost.localPosition - earth).magnitude, 1e-9);
				// Under a comma decimal culture: at 06:30 UTC the answer's right ascension is 97.5 degrees.
				System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
				try
				{
					System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
					AnimationStart.Scene("ltdDE", "<systemObject id='animD-probe'><lightTimeServer objectName='Moon'/></systemObject>",
						Common.Time.TimeUtil.UtcToJ2000("2000-01-01T06:30:00Z"), "animD-probe");
					SystemObject probeDE = AnimationStart.Get("animD-probe");
					TestProgram.Frames(() => (probeDE.localPosition - earth).magnitude > 1);
					Assert.Equal(384400d * Math.Cos(5 * Math.PI / 180) * Math.Cos(97.5 * Math.PI / 180), (probeDE.localPosition - earth).z, 1e-3);
				}
				finally
				{
					System.Globalization.CultureInfo.CurrentCulture = culture;
				}
			}
		}

		[Fact]
		public void PoseDBPositionTakesItsFramesPoseFromAnimationBlob()
		{
			string blob = Path.Combine(Path.GetTempPath(), "animP-" + Guid.NewGuid().ToString("N") + ".blob");
			using (BinaryWriter writer = new BinaryWriter(File.Create(blob)))
			{
				writer.Write(System.Text.Encoding.UTF8.GetBytes("'naif_id',-77\n'frame',J2000\n'data_point_count',2\n'start_time_j2000',-100\n'end_time_j2000',100\n\n"));
				foreach (double value in new double[] { -100, 1000, 500, 0, 10, 0, 0, 100, 3000, 500, 0, 10, 0, 0 }) writer.Write(value);
			}
			AnimationStart.Scene("posedb", "<animatedFrame name='-77' positions='" + blob + "'/>"
				+ "<systemObject id='animP-probe'><poseDBPosition unityObjectName='-77' r='' x='-77'/></systemObject>", 0, "animP-probe");
			SystemObject probe = AnimationStart.Get("animP-probe");
			TestProgram.Frames(() => probe.localPosition.magnitude > 0);
			// (2000, 500, 0) km equatorial at the time 0, in the viewer's axes.
			Vector3d expected = new Vector3d(-0.9174821315715176d * 500, -0.3977769956231563d * 500, 2000d);
			Assert.Equal(0d, (probe.localPosition - expected).magnitude, 1e-6);
		}

		[Fact]
		public void PoseDBPositionReadsDotDecimalBlobTimesUnderACommaDecimalCulture()
		{
			System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.CurrentCulture;
			try
			{
				System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
				string blob = Path.Combine(Path.GetTempPath(), "animQ-" + Guid.NewGuid().ToString("N") + ".blob");
				using (BinaryWriter writer = new BinaryWriter(File.Create(blob)))
				{
					writer.Write(System.Text.Encoding.UTF8.GetBytes("'naif_id',-78\n'frame',J2000\n'data_point_count',2\n'start_time_j2000',0.5\n'end_time_j2000',100.5\n\n"));
					foreach (double value in new double[] { 0.5, 1000, 500, 0, 20, 0, 0, 100.5, 3000, 500, 0, 20, 0, 0 }) writer.Write(value);
				}
				AnimationStart.Scene("posedbDE", "<animatedFrame name='-78' positions='" + blob + "'/>"
					+ "<systemObject id='animQ-probe'><poseDBPosition unityObjectName='-78' r='' x='-78'/></systemObject>", 2.5, "animQ-probe");
				SystemObject probe = AnimationStart.Get("animQ-probe");
				TestProgram.Frames(() => probe.localPosition.magnitude > 0);
				// (1040, 500, 0) km equatorial at the time 2.5, in the viewer's axes.
				Vector3d expected = new Vector3d(-0.9174821315715176d * 500, -0.3977769956231563d * 500, 1040d);
				Assert.Equal(0d, (probe.localPosition - expected).magnitude, 1e-6);
			}
			finally
			{
				System.Globalization.CultureInfo.CurrentCulture = culture;
			}
		}
	}
}
