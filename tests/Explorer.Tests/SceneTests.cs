using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using Explorer.Camera;
using Explorer.Objects;
using Xunit;

namespace Explorer.Tests
{
	// Starts the program once per test process, as the host does, and drives its frames.
	static class SceneStart
	{
		public static string Unique(string name)
		{
			return name + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		// Opens a document as the page does and waits until it is active.
		public static Document.Document Open(string xml)
		{
			string id = Unique("sceneDoc");
			Application.Get().AddDocument(id, TestProgram.WriteFile(id + ".xml", xml));
			TestProgram.Frames(() => DocumentManager.Get().activeDocuments.Any(d => d.id == id));
			return DocumentManager.Get().GetDocumentById(id);
		}

		// Moves the mouse to the screen point, then presses and releases the left button.
		public static void Click(float x, float y)
		{
			Input.mousePosition = new Vector3(x, y, 0f);
			PlayerLoop.RunFrame();
			Input.SetMouseButton(0, true);
			PlayerLoop.RunFrame();
			Input.SetMouseButton(0, false);
			PlayerLoop.RunFrame();
		}
	}

	public class SceneTests
	{
		public SceneTests()
		{
			TestProgram.Start();
		}

		[Fact]
		public void SceneDefinitionBuildsParentedObjectsReachableFromScripts()
		{
			string body = SceneStart.Unique("body"), moon = SceneStart.Unique("moon"), probe = SceneStart.Unique("probe");
			string scene = TestProgram.WriteFile(body + ".xml",
				"<scene><systemObject id='" + body + "' radius='10'><systemObject id='" + moon + "' position='100,0,0'/></systemObject>"
				+ "<systemObject id='" + probe + "' parent='" + moon + "' position='0,5,0'/></scene>");
			ApplicationAgent.socketApplication.SendMessage("SetSceneDefinition", scene);
			TestProgram.Frames(() => Application.Get().GetObjectById(probe) != null);

			SystemObject moonObject = Application.Get().GetObjectById(moon);
			Assert.Same(Application.Get().GetObjectById(body), moonObject.parent);
			Assert.Same(moonObject, Application.Get().GetObjectById(probe).parent);
			Assert.Equal(0.0, (Application.Get().GetObjectById(probe).worldPosition - new Vector3d(100, 5, 0)).magnitude, 9);

			Document.Document document = SceneStart.Open("<document onStart=\"document.PutIdentifier('seen', application.GetObjectById('"
				+ probe + "').parent.parent.id + ' ' + application.GetObjectById('" + body + "').children.length);\"/>");
			Assert.Equal(body + " 1", document.GetIdentifier("seen"));
			document.Close();
		}

		[Fact]
		public void TransitionsEndAtTheTargetPoseOverTheirDuration()
		{
			Camera.Camera camera = new Camera.Camera(SceneStart.Unique("transitionCamera"));
			SystemObject center = new SystemObject(SceneStart.Unique("center"));
			try
			{
				foreach (bool greatCircle in new[] { false, true })
				{
					camera.SetState(new DummyCamera(camera, new Vector3d(10, 0, 0), Quaternion.identity));
					Quaternion endOrientation = Quaternion.Euler(0, 90, 0);
					CameraTransitionParameters parameters = new CameraTransitionParameters();
					if (greatCircle)
					{
						parameters.SetGreatCircleTransitionAround(center);
					}
					camera.TransitionTo(new DummyCamera(camera, new Vector3d(0, 10, 0), endOrientation), parameters);

					camera.UpdateCamera(1.0); // half of the two seconds at speed 1
					Assert.True(camera.isTransitioning);
					// Traditional cuts straight across (radius about 7.07), great circle arcs at 10.
					Assert.Equal(greatCircle ? 10.0 : Math.Sqrt(50), camera.position.magnitude, 3);

					camera.UpdateCamera(1.0);
					Assert.False(camera.isTransitioning);
					Assert.Equal(0.0, (camera.position - new Vector3d(0, 10, 0)).magnitude, 6);
					Assert.True(Quaternion.Angle(endOrientation, camera.orientation) < 0.01f);
				}
			}
			finally
			{
				camera.Dispose();
				center.Dispose();
			}
		}

		[Fact]
		public void AScriptFliesTheMainCameraToAnObjectInOrbitAroundIt()
		{
			string earth = SceneStart.Unique("flyEarth"), moon = SceneStart.Unique("flyMoon");
			ApplicationAgent.socketApplication.SendMessage("SetSceneDefinition", TestProgram.WriteFile(earth + ".xml",
				"<scene><systemObject id='" + earth + "' radius='10'/><systemObject id='" + moon + "' radius='5' position='1000,0,0'/></scene>"));
			TestProgram.Frames(() => Application.Get().GetObjectById(moon) != null);
			Camera.Camera main = Application.Get().mainCamera;
			main.SetState(new DummyCamera(main, new Vector3d(0, 0, -50), Quaternion.identity));

			Document.Document document = SceneStart.Open("<document onStart=\"var p = CameraTransitionParameters.CreateCameraTransitionParameters();"
				+ " p.SetGreatCircleTransitionAround(application.GetObjectById('" + earth + "'));"
				+ " var camera = application.mainCamera; camera.TransitionTo(camera.CreateOrbitCamera(application.GetObjectById('" + moon + "'), 4, 90, 30), p);\"/>");
			Assert.True(main.isTransitioning);
			Assert.True(TestProgram.Frames(() => !main.isTransitioning));

			Vector3d expected = new Vector3d(1000, 0, 0) + (Vector3d)(Quaternion.Euler(30, 90, 0) * Vector3.back) * (4 * 5);
			Assert.True((main.position - expected).magnitude < 1e-3, "camera at " + main.position);
			Assert.Same(Application.Get().GetObjectById(moon), main.lookTarget);
			document.Close();
		}

		[Fact]
		public void SceneCameraConstraintsKeepTheMainCameraOutOfTheBody()
		{
			Camera.Camera main = Application.Get().mainCamera;
			try
			{
				// Asked to orbit at half the radius, right above the surface object (zoom 0.5, pitch 90),
				// or 260 away on the opposite side inside the outer radius (zoom 2.6, pitch -90), where
				// the limit is the outer radius: each constraint holds the camera at its inner radius
				// above the surface object.
				foreach (var (constraint, camera) in new[] { ("radialSigmoidConstraint inner='150' angle='0.5", "zoomLevel='0.5' pitch='90'"),
					("radialCubicConstraint inner='120' angle='0.5", "zoomLevel='0.5' pitch='90'"),
					("radialSigmoidConstraint inner='150' angle='0.5", "zoomLevel='2.6' pitch='-90'"), ("radialCubicConstraint inner='120' angle='2", "zoomLevel='2.6' pitch='-90'") })
				{
					string body = SceneStart.Unique("constrainedBody"), surface = SceneStart.Unique("surface");
					main.ClearConstraints();
					ApplicationAgent.socketApplication.SendMessage("SetSceneDefinition", TestProgram.WriteFile(body + ".xml",
						"<scene><systemObject id='" + body + "' radius='100'><systemObject id='" + surface + "' position='0,100,0'/></systemObject>"
						+ "<camera target='" + body + "' " + camera + "><" + constraint + "' outer='300' center='" + body + "' surface='" + surface + "'/></camera></scene>"));
					TestProgram.Frames(() => main.lookTarget == Application.Get().GetObjectById(body) && main.lookTarget != null);
					TestProgram.Frames(2);
					double inner = constraint.Contains("150") ? 150.0 : 120.0;
					Assert.True(main.position.y > 0, constraint + ": camera at " + main.position);
					Assert.InRange(main.position.magnitude, inner, inner + 0.01);
				}
			}
			finally
			{
				main.ClearConstraints();
			}
		}

		[Fact]
		public void ContextCameraPlacesItselfAboveItsSubject()
		{
			Camera.Camera subject = new Camera.Camera(SceneStart.Unique("subject"));
			Camera.Camera overview = new Camera.Camera(SceneStart.Unique("overview"));
			try
			{
				subject.fieldOfView = 60f;
				subject.SetState(new DummyCamera(subject, new Vector3d(6, 0, 8), Quaternion.identity));
				overview.SetState(new ContextCamera(overview, subject));

				Assert.Equal(6.0, overview.position.x, 6);
				Assert.Equal(8.0, overview.position.z, 6);
				Assert.Equal(10.0 / Math.Tan(Math.PI / 6) * 1.25, overview.position.y, 3);
				Assert.True(Vector3.Angle(Vector3.down, overview.transform.forward) < 0.01f);
			}
			finally
			{
				subject.Dispose();
				overview.Dispose();
			}
		}

		[Fact]
		public void ClicksReachDocumentsWithoutAModalElement()
		{
			string target = SceneStart.Unique("clickTarget");
			string handlers = " onObjectLeftClicked=\"document.PutIdentifier('clicked', clickedObject.id + ' ' + camera.id);\""
				+ " onBackgroundLeftClicked=\"document.PutIdentifier('sky', 'yes');\"";
			Document.Document plain = SceneStart.Open("<document" + handlers + "><documentObject id='" + target + "' radius='1000' position='5e8,0,0'/></document>");
			Document.Document modal = SceneStart.Open("<document onStart=\"document.modalElementId = 'dialog';\"" + handlers + "/>");
			Camera.Camera main = Application.Get().mainCamera;
			main.SetState(new OrbitCamera(main, Application.Get().GetObjectById(target), 3, Quaternion.identity));

			SceneStart.Click(Screen.width / 2f, Screen.height / 2f);
			Assert.Equal(target + " main", plain.GetIdentifier("clicked"));
			SceneStart.Click(1f, 1f);
			Assert.Equal("yes", plain.GetIdentifier("sky"));
			Assert.Null(modal.GetIdentifier("clicked"));
			Assert.Null(modal.GetIdentifier("sky"));
			plain.Close();
			modal.Close();
		}

		[Fact]
		public void DocumentObjectsAddReplaceKeepingChildrenAndDestroy()
		{
			string id = SceneStart.Unique("docObject"), child = SceneStart.Unique("docChild");
			Document.Document first = SceneStart.Open("<document><documentObject id='" + id + "' radius='5'><systemObject id='" + child + "'/></documentObject></document>");
			SystemObject original = Application.Get().GetObjectById(id);
			Assert.Same(original, Application.Get().GetObjectById(child).parent);

			Document.Document second = SceneStart.Open("<document><documentObject id='" + id + "' radius='7' replace='true' keepChildren='true'/></document>");
			SystemObject replacement = Application.Get().GetObjectById(id);
			Assert.True(original.isDisposed);
			Assert.Equal(7f, replacement.objectRadius);
			Assert.Same(replacement, Application.Get().GetObjectById(child).parent);

			second.Close();
			TestProgram.Frames(() => replacement.isDisposed);
			Assert.Null(Application.Get().GetObjectById(id));
			first.Close();
		}

		[Fact]
		public void RulerAndAngleRulerMeasureTwoPicks()
		{
			SystemObject a = new SystemObject(SceneStart.Unique("pickA")), b = new SystemObject(SceneStart.Unique("pickB"));
			a.localPosition = new Vector3d(3, 0, 0);
			b.localPosition = new Vector3d(0, 4, 0);
			ToolsManager tools = ToolsManager.Get();
			Camera.Camera main = Application.Get().mainCamera;
			try
			{
				tools.ActivateTool("ruler");
				Assert.Equal(2, tools.numOfSelectionsExpected);
				tools.ForceSelect(a);
				tools.ForceSelect(b);
				tools.ForceSelect(a); // the stack is empty: ignored
				Assert.Equal(5.0, ((Tools.Ruler)tools.currentActiveTool).distance, 9);
				Assert.Same(a, ((Tools.Ruler)tools.currentActiveTool).firstObject);

				main.SetState(new DummyCamera(main, Vector3d.zero, Quaternion.identity));
				tools.ActivateTool("angleruler");
				tools.ForceSelect(a);
				tools.ActivateTool("angleruler"); // activating again clears the pending pick
				Assert.Equal(2, tools.numOfSelectionsExpected);
				tools.ForceSelect(a);
				tools.ForceSelect(b);
				Assert.Equal(90.0, ((Tools.AngleRuler)tools.currentActiveTool).angle, 3);

				tools.DeactivateTool();
				Assert.False(tools.isWaitingForSelection);
			}
			finally
			{
				tools.DeactivateTool();
				a.Dispose();
				b.Dispose();
			}
		}
	}
}
