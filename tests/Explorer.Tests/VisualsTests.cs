// Scene visuals through the running application: star catalogues and constellation lines built
// from a scene definition, orbit lines, placemarks, texture patches, datasets and data patches.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Explorer;
using UnityEngine;
using Xunit;

namespace Explorer.Tests
{
	static class VisualsStart
	{
		/// <summary>The repository root, from this source file's place.</summary>
		public static string RepoRoot([System.Runtime.CompilerServices.CallerFilePath] string file = "")
		{
			return Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(file)));
		}

		public static void Ensure()
		{
			TestProgram.Start();
		}

		/// <summary>A temporary folder of this test process for the files the tests write.</summary>
		public static string TempDir
		{
			get
			{
				string dir = Path.Combine(Path.GetTempPath(), "explorer-visuals-" + System.Environment.ProcessId);
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		/// <summary>Writes a scene definition with the given children and loads it as the host does.</summary>
		public static void LoadScene(string name, string children)
		{
			string path = Path.Combine(Path.GetTempPath(), "visuals-" + name + "-" + Guid.NewGuid().ToString("N") + ".xml");
			File.WriteAllText(path, "<scene>" + children + "</scene>");
			Explorer.Application.Get().SetSceneDefinition(path);
		}

		/// <summary>Scene positions are in kilometres (KeplerianOrbit turns AU into km).</summary>
		public const float Parsec = 3.0856776e13f;

		/// <summary>The star catalogue as Stars.cs reads it: count, then per star mag, absMag, RGB bytes, position.</summary>
		public static byte[] StarCatalogue(int declaredCount, params (float absMag, byte r, byte g, byte b, Vector3 pos)[] stars)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			w.Write(declaredCount);
			foreach (var s in stars)
			{
				w.Write(s.absMag); w.Write(s.absMag); w.Write(s.r); w.Write(s.g); w.Write(s.b);
				w.Write(s.pos.x); w.Write(s.pos.y); w.Write(s.pos.z);
			}
			w.Flush();
			return ms.ToArray();
		}

		/// <summary>The constellation lines as Constellations.cs reads them.</summary>
		public static byte[] ConstellationLines(params (string name, Vector3[] stars, int[] pairs)[] constellations)
		{
			var ms = new MemoryStream();
			var w = new BinaryWriter(ms);
			foreach (var c in constellations)
			{
				byte[] name = Encoding.UTF8.GetBytes(c.name);
				w.Write((byte)name.Length); w.Write(name);
				w.Write((byte)200); w.Write((byte)220); w.Write((byte)255); w.Write((byte)255);
				w.Write((byte)c.stars.Length);
				foreach (Vector3 s in c.stars) { w.Write(s.x); w.Write(s.y); w.Write(s.z); }
				w.Write((byte)(c.pairs.Length / 2));
				foreach (int i in c.pairs) w.Write((byte)i);
			}
			w.Flush();
			return ms.ToArray();
		}

		/// <summary>An RGBA PNG of width x 1 pixels.</summary>
		public static byte[] Png(params Color32[] pixels)
		{
			return TestImages.Png(pixels.Length, 1, pixels);
		}


		public static byte[] FewStars()
		{
			float d = 10 * Parsec;
			return StarCatalogue(3,
				(0f, 255, 255, 255, new Vector3(d, 0, 0)),
				(5f, 255, 200, 150, new Vector3(0, d, 0)),
				(10f, 150, 180, 255, new Vector3(0, 0, -d)));
		}

		public static byte[] TwoConstellations(string prefix = "")
		{
			float d = 100 * Parsec;
			return ConstellationLines(
				(prefix + "Triangle", new[] { new Vector3(d, 0, 0), new Vector3(0, d, 0), new Vector3(0, 0, d) }, new[] { 0, 1, 1, 2, 2, 0 }),
				(prefix + "Bar", new[] { new Vector3(-d, 0, 0), new Vector3(0, -d, 0) }, new[] { 0, 1 }));
		}
	}

	public class VisualsTests
	{
		static string Unique(string s) { return s + Guid.NewGuid().ToString("N").Substring(0, 8); }

		[Fact]
		public void StarCatalogueGivesAParticlePairPerStarPlacedSizedAndFadedByMagnitude()
		{
			VisualsStart.Ensure();
			string path = Path.Combine(Path.GetTempPath(), Unique("few") + ".stars");
			File.WriteAllBytes(path, VisualsStart.FewStars());
			string id = Unique("stars");
			// The page's minimum star brightness multiplies the floor a star is drawn at (2 -> 4).
			TestProgram.agent.SendMessage("SetMinimumStarBrightness", "2");
			VisualsStart.LoadScene(id, "<stars id='" + id + "' url='" + path + "'/>");
			Explorer.Application app = Explorer.Application.Get();
			TestProgram.Frames(() => app.stars.Any(s => s.id == id && s.isReady && s.initialUpdateCount <= 0));
			SettingsManager.Get().minStarBrightnessMultiplier = 1f;
			Explorer.Environment.Stars stars = app.stars.Single(s => s.id == id);
			Assert.True(stars.isReady);
			Assert.Equal(6, stars.count);
			TestProgram.Frames(2);

			Particle[] p = GameObject.Find(id).GetComponent<ParticleEmitter>().particles;
			Assert.Equal(6, p.Length);
			// Each pair sits on the unit sphere in its star's direction (origin is near the Sun).
			Vector3[] dirs = { Vector3.right, Vector3.up, Vector3.back };
			for (int i = 0; i < 3; i++)
			{
				Assert.True((p[2 * i].position - dirs[i]).magnitude < 1e-3f, "glow " + i + " at " + p[2 * i].position);
				Assert.Equal(p[2 * i].position, p[2 * i + 1].position);
			}
			// At 10 parsecs the magnitude is the absolute one: 0 -> clamped 7.5, 5 -> 3.67 and 10 -> clamped 4.
			Assert.Equal(7.5f / 4f, p[0].size / p[2].size, 2);
			Assert.Equal(7.5f / 4f, p[0].size / p[4].size, 2);
			float b = app.mainCamera.settings.starBrightness;
			Assert.Equal(Mathf.Clamp01(7.5f * 0.015f + 0.1f * b), p[0].color.a, 3);
			Assert.Equal(Mathf.Clamp01(7.5f * 0.15f - 0.7f + 0.1f * (b - 1f)), p[1].color.a, 3);
			Assert.Equal(Mathf.Clamp01(4f * 0.15f - 0.7f + 0.1f * (b - 1f)), p[3].color.a, 3);
			Assert.True(p[1].color.a > p[3].color.a);
			Assert.Equal(new Color(1f, 200f / 255f, 150f / 255f, p[2].color.a), p[2].color);
		}

		[Fact]
		public void StarCatalogueWhoseCountDoesNotMatchItsLengthIsRefused()
		{
			VisualsStart.Ensure();
			byte[] bad = VisualsStart.StarCatalogue(5, (1f, 255, 255, 255, new Vector3(1e14f, 0, 0)));
			string path = Path.Combine(Path.GetTempPath(), Unique("bad") + ".stars");
			File.WriteAllBytes(path, bad);
			string id = Unique("badstars");
			// Debug.LogException writes to standard output; catch what the frames write.
			var logged = new StringWriter();
			TextWriter stdout = System.Console.Out;
			System.Console.SetOut(logged);
			try
			{
				VisualsStart.LoadScene(id, "<stars id='" + id + "' url='" + path + "'/>");
				TestProgram.Frames(() => logged.ToString().Contains("does not match"));
				TestProgram.Frames(3);
			}
			finally { System.Console.SetOut(stdout); }
			Explorer.Environment.Stars stars = Explorer.Application.Get().stars.Single(s => s.id == id);
			Assert.False(stars.isReady);
			Assert.Contains("InvalidDataException: Star count 5 does not match the catalogue size.", logged.ToString());
		}

		[Fact]
		public void ConstellationLinesGiveASegmentMeshPerPairAndALabelAtTheCentroidAndShowAndHide()
		{
			VisualsStart.Ensure();
			string prefix = Unique("c");
			string path = Path.Combine(Path.GetTempPath(), prefix + ".constellations");
			File.WriteAllBytes(path, VisualsStart.TwoConstellations(prefix));
			string id = Unique("constellations");
			Explorer.Application app = Explorer.Application.Get();
			app.mainCamera.settings.doShowConstellations = false;
			VisualsStart.LoadScene(id, "<constellations id='" + id + "' url='" + path + "'/>");
			TestProgram.Frames(() => app.constellations.Any(c => c.id == id && c.isReady));
			Explorer.Environment.Constellations lines = app.constellations.Single(c => c.id == id);
			Assert.True(lines.isReady);
			Assert.False(lines.isVisible);

			Transform root = GameObject.Find(id).transform;
			Transform triangle = root.Find(prefix + "Triangle"), bar = root.Find(prefix + "Bar");
			Assert.Equal(3, triangle.GetComponentsInChildren<MeshFilter>().Length);
			Assert.Single(bar.GetComponentsInChildren<MeshFilter>());
			MeshRenderer[] renderers = root.GetComponentsInChildren<MeshRenderer>();
			Assert.Equal(4, renderers.Length);
			Assert.All(renderers, r => Assert.False(r.enabled));

			// A label at each constellation's centroid.
			float d = 100 * VisualsStart.Parsec;
			var labels = Explorer.Objects.AbstractObject.all.OfType<Explorer.Objects.Label>().ToList();
			Explorer.Objects.Label triLabel = labels.Single(l => l.displayText == prefix + "Triangle");
			Explorer.Objects.Label barLabel = labels.Single(l => l.displayText == prefix + "Bar");
			Assert.True(((Vector3)triLabel.position - new Vector3(d, d, d) / 3f).magnitude < d * 1e-5f);
			Assert.True(((Vector3)barLabel.position - new Vector3(-d, -d, 0) / 2f).magnitude < d * 1e-5f);

			// Shown: every segment draws, each a thin quad between its two stars on the unit sphere.
			app.mainCamera.settings.doShowConstellations = true;
			TestProgram.Frames(3);
			Assert.True(lines.isVisible);
			Assert.All(renderers, r => Assert.True(r.enabled));
			Vector3[] v = triangle.Find("0").GetComponent<MeshFilter>().mesh.vertices;
			Assert.True(((v[0] + v[1]) / 2f - Vector3.right).magnitude < 1e-3f, "segment 0 starts at " + v[0]);
			Assert.True(((v[2] + v[3]) / 2f - Vector3.up).magnitude < 1e-3f, "segment 0 ends at " + v[2]);
			Assert.Equal(0.002f, (v[1] - v[0]).magnitude, 4);
			Assert.NotNull(triLabel.guiText.font);

			// Hidden again.
			app.mainCamera.settings.doShowConstellations = false;
			TestProgram.Frames(2);
			Assert.False(lines.isVisible);
			Assert.All(renderers, r => Assert.False(r.enabled));
		}

		[Fact]
		public void DatasetAppliesItsCubeMapToItsTargetBodyAndItsDataMapDecodesValues()
		{
			VisualsStart.Ensure();
			string dir = VisualsStart.TempDir;
			foreach (string face in CubeSphere.CubeMap.faceNames)
				File.WriteAllBytes(Path.Combine(dir, "face-" + face + ".png"), VisualsStart.Png(new Color32(10, 20, 30, 255)));
			// Data map: 16-bit values in green (times 255) and blue: 0, 257, 1000.
			File.WriteAllBytes(Path.Combine(dir, "datamap.png"), VisualsStart.Png(new Color32(0, 0, 0, 255), new Color32(0, 1, 2, 255), new Color32(0, 3, 235, 255)));
			string body = Unique("visEarth"), doc = Unique("dsdoc");
			VisualsStart.LoadScene(body, "<systemObject id='" + body + "' displayName='Earth' radius='6371'><spheroidBody/></systemObject>");
			Explorer.Application app = Explorer.Application.Get();
			TestProgram.Frames(() => app.GetObjectById(body) != null);
			string docPath = Path.Combine(Path.GetTempPath(), doc + ".xml");
			File.WriteAllText(docPath, "<document><dataset id='ds' targetBody='" + body + "' url='" + dir + "/face-{face}.png' dataTexUrl='" + dir + "/datamap.png'/>"
				// Apply only starts the faces' download until they are in, so the script repeats it.
				+ "<onUpdate>var d = document.GetDatasetById('ds'); if (!d.isApplied) d.Apply();"
				+ " else if (!document.HasIdentifier('told') &amp;&amp; d.dataMap.dataTex != null) { document.PutIdentifier('told', 1);"
				+ " console.Write('" + doc + " applied ' + d.isApplied + ' map ready ' + d.dataMap.isReady); }</onUpdate></document>");
			app.AddDocument(doc, docPath);
			TestProgram.Frames(() => Explorer.Console.Get().lines.Any(l => l.StartsWith(doc + " applied")));
			Assert.True(Explorer.Console.Get().lines.Contains(doc + " applied true map ready true"), "console: " + string.Join(" / ", Explorer.Console.Get().lines.Where(l => !l.Contains("Bad download"))).Replace("\n", " "));

			Explorer.Document.Content.Dataset dataset = DocumentManager.Get().activeDocuments.Single(d => d.id == doc).GetDatasetById("ds");
			Explorer.Objects.BaseSpheroidBody spheroid = app.GetObjectById(body).GetSpheroidBody();
			Assert.Same(dataset, spheroid.dataset);
			Assert.Same(dataset.cubeMap.faces[2], spheroid.material.GetTexture("posy"));

			var vd = new Explorer.Document.Content.ValueDefinition("vd", null) { scalingFactor = 0.5f, numOffset = 1f, bottom = 0f, variation = 1000f };
			Explorer.Document.Content.DataMap map = dataset.dataMap;
			Assert.Equal(3, map.dataTex.width);
			Assert.Equal(1f, map.GetCursorPositionFromColor(map.CheckPixel(0, 0), vd) * 1000f, 3);
			Assert.Equal(257f * 0.5f + 1f, map.GetCursorPositionFromColor(map.CheckPixel(1, 0), vd) * 1000f, 2);
			Assert.Equal(1000f * 0.5f + 1f, map.GetCursorPositionFromColor(map.CheckPixel(2, 0), vd) * 1000f, 2);

			dataset.Remove();
			Assert.Null(spheroid.dataset);
		}

		static Vector3 LatLon(float latDeg, float lonDeg)
		{
			float lat = latDeg * Mathf.Deg2Rad, lon = lonDeg * Mathf.Deg2Rad;
			return new Vector3(Mathf.Cos(lat) * Mathf.Cos(lon), Mathf.Sin(lat), Mathf.Cos(lat) * Mathf.Sin(lon));
		}

		[Fact]
		public void DataPatchBuildsItsTexturedLatLonQuadWithMetadataReadableFromScripts()
		{
			VisualsStart.Ensure();
			string dir = VisualsStart.TempDir;
			File.WriteAllBytes(Path.Combine(dir, "patch.png"), VisualsStart.Png(new Color32(255, 0, 0, 255), new Color32(0, 0, 255, 255)));
			string body = Unique("patchEarth"), doc = Unique("dpdoc"), patchId = Unique("seaIce");
			VisualsStart.LoadScene(body, "<systemObject id='" + body + "' displayName='Earth' radius='6371'><spheroidBody/></systemObject>");
			Explorer.Application app = Explorer.Application.Get();
			TestProgram.Frames(() => app.GetObjectById(body) != null);
			// Corners are "longitude,latitude".
			string docPath = Path.Combine(Path.GetTempPath(), doc + ".xml");
			File.WriteAllText(docPath, "<document><dataPatch id='" + patchId + "' targetBody='" + body + "' date='2012-07-31' datasetName='Sea ice'"
				+ " title='Arctic' description='Ice cover' lowerLeft='0,10' lowerRight='20,10' upperLeft='0,30' upperRight='20,30' texUrl='" + dir + "/patch.png'/>"
				+ "<onReady>var p = document.GetDataPatchById('" + patchId + "'); p.alpha = 0.5; p.NewGenerateMesh();"
				+ " console.Write('" + doc + " ' + p.datasetName + ' / ' + p.title + ' / ' + p.description + ' / diagonal ' + p.diagonalLength.toFixed(3));</onReady></document>");
			app.AddDocument(doc, docPath);
			TestProgram.Frames(() => GameObject.Find(patchId) != null);
			Assert.True(Explorer.Console.Get().lines.Contains(doc + " Sea ice / Arctic / Ice cover / diagonal " + (LatLon(10, 0) - LatLon(30, 20)).magnitude.ToString("0.000", System.Globalization.CultureInfo.InvariantCulture)), string.Join(" / ", Explorer.Console.Get().lines.Where(l => l.Contains(doc))));

			Explorer.Document.Content.DataPatch content = DocumentManager.Get().activeDocuments.Single(d => d.id == doc).GetDataPatchById(patchId);
			Assert.Equal(new DateTime(2012, 7, 31), content.date);
			Assert.Equal(new Vector2(30, 20), content.upperRight);
			GameObject patch = GameObject.Find(patchId);
			Mesh mesh = patch.GetComponent<MeshFilter>().mesh;
			Assert.Equal(31 * 31, mesh.vertices.Length);
			Assert.Equal(30 * 30 * 6, mesh.triangles.Length);
			Assert.True((mesh.vertices[0] - LatLon(10, 0)).magnitude < 1e-4f, "lower left " + mesh.vertices[0]);
			Assert.True((mesh.vertices[30] - LatLon(30, 0)).magnitude < 1e-4f, "upper left " + mesh.vertices[30]);
			Assert.True((mesh.vertices[31 * 31 - 1] - LatLon(30, 20)).magnitude < 1e-4f, "upper right " + mesh.vertices[960]);
			Assert.Equal(new Vector2(1, 1), mesh.uv[960]);
			Assert.Same(app.GetObjectById(body).transform, patch.transform.parent);
			Assert.Equal(1.001f, patch.transform.localScale.x, 5);
			Assert.Equal(2, patch.GetComponent<MeshRenderer>().material.mainTexture.width);
			// The alpha set before the texture arrived.
			Assert.Equal(0.5f, patch.GetComponent<MeshRenderer>().material.color.a);
		}

		[Fact]
		public void SpheroidTexturePatchBuildsItsLatLonMeshAboveTheSurfaceWithItsDocumentsVideoAndMovesBySetGeoDegrees()
		{
			VisualsStart.Ensure();
			string body = Unique("stpEarth"), doc = Unique("stpdoc"), patchName = Unique("stp");
			string clip = Path.Combine(VisualsStart.RepoRoot(), "examples", "video", "media", "playlist", "clipA");
			Assert.True(Directory.Exists(clip), "the video example holds " + clip);
			string docPath = Path.Combine(Path.GetTempPath(), doc + ".xml");
			File.WriteAllText(docPath, "<document><video id='layer' url='" + clip + "' baseFPS='4'/></document>");
			Explorer.Application app = Explorer.Application.Get();
			app.AddDocument(doc, docPath);
			TestProgram.Frames(() => DocumentManager.Get().activeDocuments.Any(d => d.id == doc));
			VisualsStart.LoadScene(body, "<systemObject id='" + body + "' radius='6371'><spheroidBody equatorialRadius='6371' polarRadius='6357'/>"
				+ "<spheroidTexturePatch name='" + patchName + "' latmin='10' latmax='30' longmin='0' longmax='20' image='layer' docID='" + doc + "'/></systemObject>");
			TestProgram.Frames(() => app.GetObjectById(body) != null);

			Explorer.Objects.SpheroidTexturePatch patch = SpheroidTexturePatchCollection.GetPatch(patchName);
			Assert.NotNull(patch);
			GameObject go = GameObject.Find(body + " Spheroid");
			Assert.Same(app.GetObjectById(body).transform, go.transform.parent);
			Assert.Equal(1.01101f, go.transform.localScale.x, 5);
			Assert.Equal(6357f / 6371f * 1.01101f, go.transform.localScale.y, 5);
			Vector3[] v = go.GetComponent<MeshFilter>().mesh.vertices;
			Assert.Equal(31 * 31, v.Length);
			Assert.Equal(30 * 30 * 6, go.GetComponent<MeshFilter>().mesh.triangles.Length);
			Assert.True((v[0] - LatLon(10, 0)).magnitude < 2e-3f, "corner " + v[0]);
			Assert.True((v[960] - LatLon(30, 20)).magnitude < 2e-3f, "corner " + v[960]);

			// The document's video is its texture.
			TestProgram.Frames(() => go.GetComponent<MeshRenderer>().material.mainTexture != null);
			Explorer.Document.Content.Video video = DocumentManager.Get().activeDocuments.Single(d => d.id == doc).GetVideoById("layer");
			Assert.Same(video, patch.baseImage);
			Assert.Same(video.GetBaseTexture(), go.GetComponent<MeshRenderer>().material.mainTexture);

			SpheroidTexturePatchCollection.SetGeoDegrees(patchName, -40f, -20f, -30f, -10f);
			v = go.GetComponent<MeshFilter>().mesh.vertices;
			Assert.True((v[0] - LatLon(-30, -40)).magnitude < 2e-3f, "moved corner " + v[0]);
			Assert.True((v[960] - LatLon(-10, -20)).magnitude < 2e-3f, "moved corner " + v[960]);
		}

		/// <summary>Loads a body with a texture patch and a second, smaller body, then runs the document script on the patch and the second body.</summary>
		static (GameObject go, string doc, string mars) ReparentTexturePatch(string script)
		{
			string body = Unique("rpEarth"), patchName = Unique("rp"), doc = Unique("rpdoc"), mars = Unique("rpMars");
			VisualsStart.LoadScene(body, "<systemObject id='" + body + "' radius='6371'><spheroidBody equatorialRadius='6371' polarRadius='6357'/>"
				+ "<spheroidTexturePatch name='" + patchName + "' docID='" + doc + "'/></systemObject>"
				+ "<systemObject id='" + mars + "' radius='3390' position='1e5,0,0'><spheroidBody equatorialRadius='3396' polarRadius='3376'/></systemObject>");
			Explorer.Application app = Explorer.Application.Get();
			TestProgram.Frames(() => app.GetObjectById(mars) != null);
			GameObject go = GameObject.Find(body + " Spheroid");
			string docPath = Path.Combine(Path.GetTempPath(), doc + ".xml");
			File.WriteAllText(docPath, "<document><onReady>var patch = application.GetObjectById('" + body + "').GetComponentById('" + patchName + "');"
				+ " var mars = application.GetObjectById('" + mars + "'); " + script + " console.Write('" + doc + " reparented');</onReady></document>");
			app.AddDocument(doc, docPath);
			TestProgram.Frames(() => DocumentManager.Get().activeDocuments.Any(d => d.id == doc));
			TestProgram.Frames(3);
			return (go, doc, mars);
		}

		[Fact]
		public void SpheroidTexturePatchReparentedToASmallerBodyIsScaledToThatBody()
		{
			VisualsStart.Ensure();
			var (go, doc, mars) = ReparentTexturePatch("patch.Reparent(mars);");
			Assert.Contains(doc + " reparented", Explorer.Console.Get().lines);
			Assert.Same(Explorer.Application.Get().GetObjectById(mars).transform, go.transform.parent);
			Assert.Equal(3396f / 3390f * 1.01101f, go.transform.localScale.x, 4);
			Assert.Equal(3376f / 3390f * 1.01101f, go.transform.localScale.y, 4);
		}

		[Fact]
		public void SpheroidTexturePatchReparentedAfterItsObjectIsDestroyedStaysWithoutOne()
		{
			VisualsStart.Ensure();
			var (go, doc, _) = ReparentTexturePatch("patch.DestroyGameObject(); patch.Reparent(mars);");
			Assert.Contains(doc + " reparented", Explorer.Console.Get().lines);
			Assert.True(go == null);
		}

		[Fact]
		public void SetGeoDegreesOfAnUnknownPatchNameIsReportedAsNotFound()
		{
			VisualsStart.Ensure();
			string name = Unique("noPatch");
			SpheroidTexturePatchCollection.SetGeoDegrees(name, -40f, -20f, -30f, -10f);
			Assert.Contains("Error: SetGeoDegrees(" + name + " is not found", Explorer.Console.Get().lines);
		}

		[Fact]
		public void OrbitLinesLieOnTheirConicForEllipticalParabolicAndHyperbolicStates()
		{
			VisualsStart.Ensure();
			string sun = Unique("olSun");
			const double mass = 1.989e30, r = 1.496e8;
			double mu = Explorer.Objects.OsculatingOrbit.G * mass, vEscape = Math.Sqrt(2 * mu / r);
			var kinds = new (string name, double v)[] { ("Ellipse", vEscape / Math.Sqrt(2) * 1.2), ("Parabola", vEscape), ("Hyperbola", vEscape * 1.5) };
			var inv = System.Globalization.CultureInfo.InvariantCulture;
			string planets = string.Concat(kinds.Select(k => "<systemObject id='" + sun + k.name + "' radius='6000' position='" + r.ToString("R", inv) + ",0,0' velocity='0,0," + k.v.ToString("R", inv)
				+ "'><orbitLine id='line' segments='60' neverTooClose='true' orbitType='osculating' fadeSpeed='5'/></systemObject>"));
			VisualsStart.LoadScene(sun, "<systemObject id='" + sun + "' radius='696000' position='0,0,2e8' mass='" + mass.ToString("R", inv) + "'>" + planets + "</systemObject>");
			Explorer.Application app = Explorer.Application.Get();
			TestProgram.Frames(() => app.GetObjectById(sun + "Hyperbola") != null);
			TestProgram.Frames(30);

			foreach (var k in kinds)
			{
				GameObject line = GameObject.Find(sun + k.name + " LineMesh line");
				Assert.True(line.GetComponent<MeshRenderer>().enabled, k.name + " shown");
				Mesh mesh = line.GetComponent<MeshFilter>().mesh;
				Assert.Equal(MeshTopology.Lines, mesh.GetTopology(0));
				Assert.Equal(120, mesh.vertices.Length);
				// Every point relative to the Sun satisfies the focus-directrix rule |p| + e (p.x) = h^2/mu,
				// the periapsis being the present place (+x) as the speed is across the radius.
				double e = k.v * k.v * r / mu - 1, semiLatus = (r * k.v) * (r * k.v) / mu;
				int checkedPoints = 0;
				for (int i = 0; i < 120; i += 7)
				{
					// Vertices are offsets from the planet, whatever the Sun's place.
					double x = (double)mesh.vertices[i].x + r, y = mesh.vertices[i].y, z = mesh.vertices[i].z;
					double distance = Math.Sqrt(x * x + y * y + z * z);
					if (distance > 100 * semiLatus) continue; // the open ends run far out, past what floats resolve
					double lhs = distance + e * x;
					Assert.True(Math.Abs(lhs / semiLatus - 1) < 1e-3, k.name + " point " + i + " off its conic: " + lhs / semiLatus);
					checkedPoints++;
				}
				Assert.True(checkedPoints >= 5, k.name + " checked " + checkedPoints);
				// The line fades in along its length (direction of travel).
				Assert.True(mesh.colors[2].a < mesh.colors[100].a, k.name + " fades " + mesh.colors[2].a + " -> " + mesh.colors[100].a);
			}
		}

		[Fact]
		public void OrbitLineDrawsTheSegmentsAScriptSetsAfterItsStart()
		{
			VisualsStart.Ensure();
			string sun = Unique("olSegSun");
			VisualsStart.LoadScene(sun, "<systemObject id='" + sun + "' radius='696000' mass='1.989e30'><systemObject id='" + sun + "Planet' radius='6000' position='1.496e8,0,0' velocity='0,0,35.746'>"
				+ "<orbitLine id='line' segments='60' neverTooClose='true' orbitType='osculating'/></systemObject></systemObject>");
			Explorer.Application app = Explorer.Application.Get();
			TestProgram.Frames(() => app.GetObjectById(sun + "Planet") != null);
			((Explorer.Objects.OrbitLine)app.GetObjectById(sun + "Planet").GetComponentById("line")).segments = 90;
			TestProgram.Frames(30);
			Assert.Equal(180, GameObject.Find(sun + "Planet LineMesh line").GetComponent<MeshFilter>().mesh.vertices.Length);
		}

			[Fact]
		public void PlacemarksSitOnTheSurfaceRunTheirScriptsOnHoverAndClickAndAreDrivenFromTheDocument()
		{
			VisualsStart.Ensure();
			string dir = VisualsStart.TempDir;
			File.WriteAllBytes(Path.Combine(dir, "pin.png"), VisualsStart.Png(new Color32(255, 255, 0, 255), new Color32(255, 255, 0, 255)));
			string body = Unique("pmEarth"), doc = Unique("pmdoc");
			// The main camera looks along +z from near the origin; longitude -90 faces it.
			VisualsStart.LoadScene(body, "<systemObject id='" + body + "' radius='100' position='0,0,1000'><spheroidBody equatorialRadius='100' polarRadius='80'/></systemObject>");
			Explorer.Application app = Explorer.Application.Get();
			TestProgram.Frames(() => app.GetObjectById(body) != null);
			string say = "console.Write('" + doc + " ' + placemarkId + ' ";
			string docPath = Path.Combine(Path.GetTempPath(), doc + ".xml");
			File.WriteAllText(docPath, "<document><image id='pinImage' url='" + dir + "/pin.png'/><style id='red'><normal textColor='1,0,0,1'/></style>"
				+ "<placemarkContent id='sites' targetBody='" + body + "' active='true'>"
				+ "<placemark id='front' lat='0' lon='-90' image='pinImage' pixelSize='20,20' onClick=\"" + say + "clicked')\" onHover=\"" + say + "hovered')\" onHoverExit=\"" + say + "left')\"/>"
				+ "<placemark id='north' lat='45' lon='-90' text='North' onClick=\"" + say + "clicked')\"/><placemark id='back' lat='0' lon='90' text='Back'/></placemarkContent>"
				+ "<onReady>console.Write('" + doc + " enable ' + document.EnablePlacemarkByIdFromDocument('north') + ' ' + document.EnablePlacemarkByIdFromDocument('nowhere')"
				+ " + ' color ' + document.GetPlacemarkContentById('sites').ChangePlacemarkColorById('north', document.GetStyleById('red').normalTextColor));</onReady></document>");
			app.AddDocument(doc, docPath);
			TestProgram.Frames(() => Explorer.Console.Get().lines.Any(l => l.StartsWith(doc + " enable")));
			Assert.Contains(doc + " enable true false color true", Explorer.Console.Get().lines);

			// The container on the body holds both placemarks at their surface points (unit = body radius).
			Explorer.Objects.SystemObject earth = app.GetObjectById(body);
			var container = (Explorer.Objects.PlacemarkContainer)earth.GetComponentById("sites");
			Assert.Equal("north", container.activeIndividualPlacemarkId);
			var front = container.GetImagePlacemarkById("front");
			var north = container.GetTextPlacemarkById("north");
			Assert.True((front.localPos - new Vector3(0, 0, -1)).magnitude < 1e-5f, "front at " + front.localPos);
			float c = Mathf.Cos(45 * Mathf.Deg2Rad), surface = 1f / Mathf.Sqrt(c * c / (100f * 100f) + c * c / (80f * 80f));
			Assert.True((north.localPos - new Vector3(0, c, -c) * surface / 100f).magnitude < 1e-5f, "north at " + north.localPos);
			Assert.Equal(new Color(1, 0, 0, 1), new Color(north.label.color.r, north.label.color.g, north.label.color.b, 1));

			// Shown: each sits where the camera sees its surface point; the image has its document image.
			TestProgram.Frames(() => front.imageLabel.texture != null);
			TestProgram.Frames(2);
			Assert.Same(DocumentManager.Get().GetDocumentById(doc).GetImageById("pinImage").texture, front.imageLabel.texture);
			Vector3 frontScreen = app.primaryCamera.WorldToViewportPoint(earth.transform.TransformPoint(front.localPos));
			Assert.Equal(frontScreen, front.imageLabel.normalizedScreenPosition);
			Assert.True(Math.Abs(frontScreen.x - 0.5f) < 1e-3f && Math.Abs(frontScreen.y - 0.5f) < 1e-3f, "front on screen at " + frontScreen);
			Assert.True(((Vector3)(north.label.position - earth.worldPosition) - north.localPos * 100f).magnitude < 1e-3f, "north world " + north.label.position);
			// The pick meets the flattened body as drawn: the near side shows, the far side is hidden.
			TestProgram.Frames(30);
			Assert.True(north.label.color.a > 0.5f, "north alpha " + north.label.color.a);
			Assert.True(container.GetTextPlacemarkById("back").label.color.a < 0.01f, "back alpha " + container.GetTextPlacemarkById("back").label.color.a);

			// Hover, click, leave the image; click the text.
			Input.mousePosition = new Vector3(frontScreen.x * Screen.width, frontScreen.y * Screen.height, 0);
			TestProgram.Frames(2);
			Input.SetMouseButton(0, true); TestProgram.Frames(1); Input.SetMouseButton(0, false); TestProgram.Frames(1);
			Input.mousePosition = new Vector3(1, 1, 0);
			TestProgram.Frames(2);
			Input.mousePosition = new Vector3(north.label.normalizedScreenPosition.x * Screen.width + 3, north.label.normalizedScreenPosition.y * Screen.height, 0);
			TestProgram.Frames(1);
			Input.SetMouseButton(0, true); TestProgram.Frames(1); Input.SetMouseButton(0, false); TestProgram.Frames(1);
			var mine = Explorer.Console.Get().lines.Where(l => l.StartsWith(doc + " ") && !l.Contains(" enable ")).Distinct().ToList();
			Assert.Equal(new[] { doc + " front hovered", doc + " front clicked", doc + " front left", doc + " north clicked" }, mine);
			Assert.Equal(1, Explorer.Console.Get().lines.Count(l => l == doc + " front left"));

			// Closing the document takes its placemarks away.
			DocumentManager.Get().GetDocumentById(doc).Close();
			TestProgram.Frames(() => container.isDisposed);
			Assert.True(container.isDisposed);
		}
	}
}
