using System;
using System.IO;
using System.Text;
using Xunit;
using Common.Time;
using Common.Xml;
using Precise.Animation;

namespace Explorer.Tests
{
	public class FoundationTests
	{
		// Writes a blob file: header lines, an empty line, then the points as little-endian doubles.
		private static Stream WriteBlob(string[] headers, double[][] points)
		{
			string path = Path.GetTempFileName();
			using (BinaryWriter writer = new BinaryWriter(File.Create(path)))
			{
				writer.Write(Encoding.UTF8.GetBytes(string.Join("\n", headers) + "\n\n"));
				foreach (double[] point in points)
				{
					foreach (double value in point)
					{
						writer.Write(value);
					}
				}
			}
			return new MemoryStream(File.ReadAllBytes(path));
		}

		private static string[] Headers(int count, double start, double end)
		{
			return new[] { "'naif_id',399", "'frame',J2000", "'data_point_count'," + count,
				"'start_time_j2000'," + start, "'end_time_j2000'," + end };
		}

		[Fact]
		public void EphemerisBlobsInterpolateAndClamp()
		{
			// x = t^2: the cubic Hermite curve through (0, v 0) and (2, v 4) is exact.
			var pv = new PositionVelocityAnimationBlob(WriteBlob(Headers(2, 0, 2),
				new[] { new double[] { 0, 0, 0, 0, 0, 0, 0 }, new double[] { 2, 4, 0, 0, 4, 0, 0 } }));
			Assert.Equal(1.0, pv.GetPosition(1).x, 12);
			Assert.Equal(2.0, pv.GetVelocity(1).x, 12);
			Assert.Equal(0.0, pv.GetPosition(-5).x);
			Assert.Equal(4.0, pv.GetPosition(9).x);
			Assert.Equal(4.0, pv.GetVelocity(9).x);

			// Identity at t = 0, 90 degrees about z at t = 10; halfway is 45 degrees.
			double s = Math.Sqrt(0.5);
			var q = new QuaternionAnimationBlob(WriteBlob(Headers(2, 0, 10),
				new[] { new double[] { 0, 0, 0, 0, 1 }, new double[] { 10, 0, 0, s, s } }));
			var m = q.GetRotationMatrix(5);
			Assert.Equal(s, m[0, 0], 12);
			Assert.Equal(-s, m[0, 1], 12);
			Assert.Equal(s, m[1, 0], 12);
			Assert.Equal(1.0, m[2, 2], 12);
			Assert.Equal(1.0, q.GetRotationMatrix(-3)[0, 0], 12);
			Assert.Equal(-1.0, q.GetRotationMatrix(20)[0, 1], 12);
		}

		[Fact]
		public void WorldTransformCompressesBeyondTransition()
		{
			UnityEngine.Vector3 shown;
			double real;
			float display, scale;

			WorldTransform.Transform(new Vector3d(1000000, 0, 0), Vector3d.zero, out shown, out real, out display, out scale);
			Assert.Equal(1000000f, display);
			Assert.Equal(1f, scale);

			WorldTransform.Transform(new Vector3d(0, 3000000, 0), Vector3d.zero, out shown, out real, out display, out scale);
			double expected = 2000000 + Math.Pow(1000000, 0.7);
			Assert.Equal(3000000.0, real);
			Assert.Equal(expected, display, 0);
			Assert.Equal(expected, shown.y, 0);
			Assert.Equal(expected / 3000000, scale, 6);

			WorldTransform.Transform(new Vector3d(0, 0, 1e20), Vector3d.zero, out shown, out real, out display, out scale);
			Assert.Equal((float)WorldTransform.farDistance, display);
		}

		[Fact]
		public void XmlDocumentParsesIntoElementTree()
		{
			XmlElement root = XmlParser.Parse(
				"<document id='main'>" +
				"<style id='title'><font name='Futura' size='14'/><normal textColor='1,0.5,0'/></style>" +
				"<image id='a' url='images/a.png'/><image id='b'/>" +
				"<script id='s'><![CDATA[x < 1]]></script>" +
				"</document>", "test.xml", false);

			XmlElement doc = root.GetFirstElem("document");
			Assert.Equal("main", XmlParser.ParseStringAttribute("id", doc, ""));
			Assert.Equal(new[] { "style", "image", "image", "script" }, doc.children.ConvertAll(e => e.tag).ToArray());
			Assert.Equal(2, doc["image"].Count);
			Assert.Null(doc["video"]);
			Assert.Equal("images/a.png", XmlParser.ParseUrlAttribute("url", doc["image"][0], ""));
			Assert.Equal("none", XmlParser.ParseUrlAttribute("url", doc["image"][1], "none"));

			XmlElement style = doc.GetFirstElem("style");
			Assert.True(style.HasElem("font"));
			Assert.Equal(14, XmlParser.ParseIntAttribute("size", style.GetFirstElem("font"), 12));
			Assert.Equal(new UnityEngine.Color(1f, 0.5f, 0f, 1f), XmlParser.ParseColorAttribute("textColor", style.GetFirstElem("normal"), UnityEngine.Color.white));
			Assert.Equal("x < 1", doc.GetFirstElemContentSafe("script"));
			Assert.Equal("", doc.GetFirstElemContentSafe("missing"));
		}

		[Fact]
		public void XmlParserKeepsDefaultsOnBadValues()
		{
			XmlElement e = XmlParser.Parse("<e f='abc' b='maybe' c='1,2' v='1,2,x' n='Other' i='2.5'/>", "", false).GetFirstElem("e");
			Assert.Equal(7f, XmlParser.ParseFloatAttribute("f", e, 7f));
			Assert.True(XmlParser.ParseBoolAttribute("b", e, true));
			Assert.Equal(UnityEngine.Color.white, XmlParser.ParseColorAttribute("c", e, UnityEngine.Color.white));
			Assert.Equal(UnityEngine.Vector3.one, XmlParser.ParseVector3Attribute("v", e, UnityEngine.Vector3.one));
			Assert.Equal(DayOfWeek.Monday, XmlParser.ParseEnumAttribute("n", e, DayOfWeek.Monday));
			Assert.Equal(3, XmlParser.ParseIntAttribute("i", e, 3));
		}

		[Fact]
		public void TimeUtilRoundTripsThroughJ2000()
		{
			Assert.Equal(0.0, TimeUtil.UtcToJ2000("2000-01-01T11:58:55.816Z"), 6);
			Assert.Equal(0.0, TimeUtil.JulianDateToJ2000(2451545.0));
			double seconds = TimeUtil.UtcToJ2000("2012-08-06T05:17:57.5Z");
			Assert.Equal(new DateTime(2012, 8, 6, 5, 17, 57, 500, DateTimeKind.Utc), TimeUtil.J2000ToDateTime(seconds));
			Assert.Equal("2012-08-06T05:17:57.5", TimeUtil.J2000SecondsToFormattedString(seconds, "yyyy-MM-ddTHH:mm:ss.f"));
		}

		[Fact]
		public void SortedAddKeepsBinarySearchOrder()
		{
			string[] ids = ArrayUtil<string>.Create(0);
			foreach (string id in new[] { "b", "A", "a", "_x", "B", "10", "9" })
			{
				ArrayUtil<string>.SortedAdd(ref ids, id);
			}
			foreach (string id in new[] { "b", "A", "a", "_x", "B", "10", "9" })
			{
				Assert.True(Array.BinarySearch<string>(ids, id) >= 0, id);
			}
		}
	}
}
