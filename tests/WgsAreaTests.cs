using System.Drawing;
using SoaringDotNET.Data;
using Xunit;

namespace GliderTools.Tests
{
	public class WgsAreaTests
	{
		// 50 N to 49 N, 8 E to 9 E: the top is the smaller latitude
		static WgsArea Box()
		{
			return new WgsArea(-18000000, 2880000, -17640000, 3240000);
		}

		[Fact]
		public void PointsAndAreasInsideAndAcrossThe180Line()
		{
			WgsArea box = Box();
			Assert.True(box.PointInArea(new WgsPoint(-17820000, 3060000)));
			Assert.False(box.PointInArea(new WgsPoint(-18100000, 3060000)));
			Assert.False(box.PointInArea(new Point(3300000, -17820000)));

			WgsArea dateLine = new WgsArea(-18000000, 64000000, -17640000, -64000000);
			Assert.True(dateLine.PointInArea(new WgsPoint(-17820000, 64500000)));
			Assert.True(dateLine.PointInArea(new WgsPoint(-17820000, -64500000)));
			Assert.False(dateLine.PointInArea(new WgsPoint(-17820000, 0)));

			// a tall thin area crosses the box with no corner inside it
			Assert.True(box.AreaIntersect(new WgsArea(-18100000, 2950000, -17500000, 3000000)));
			Assert.False(box.AreaIntersect(new WgsArea(-18000000, 4000000, -17640000, 4360000)));
		}

		[Fact]
		public void AnAreaAcrossThe180LineMeetsOnlyTheAreasItsLongitudesReach()
		{
			// 165 E to 160 W, 10 S to 20 S
			WgsArea across = new WgsArea(3600000, 59400000, 7200000, -57600000);
			WgsArea east = new WgsArea(1800000, -54000000, 9000000, -50400000);
			WgsArea greenwich = new WgsArea(0, 2880000, 10800000, 3600000);
			WgsArea inside = new WgsArea(1800000, 61200000, 9000000, 63000000);
			foreach (WgsArea a in new WgsArea[] { east, greenwich })
			{
				Assert.False(across.AreaIntersect(a));
				Assert.False(a.AreaIntersect(across));
			}
			// taller and narrower than the area: a cross with no corner inside the other
			Assert.True(across.AreaIntersect(inside));
			Assert.True(inside.AreaIntersect(across));
		}

		[Fact]
		public void UnionAcrossThe180LineWidthAndCenter()
		{
			WgsArea box = Box();
			Assert.Equal(360000, box.Width);
			Assert.Equal(360000, box.Height);
			Assert.Equal(-17820000, box.Center.Latitude);
			Assert.Equal(3060000, box.Center.Longitude);

			WgsArea east = new WgsArea(-18000000, 64000000, -17640000, 64500000);
			east.Union(new WgsArea(-18360000, -64400000, -17800000, -64000000));
			Assert.True(east.EastWest);
			Assert.Equal(-18360000, east.TopLat);
			Assert.Equal(-17640000, east.BottomLat);
			Assert.Equal(64000000, east.LeftLon);
			Assert.Equal(-64000000, east.RightLon);
			Assert.Equal(1600000, east.Width);
			Assert.Equal(64800000, east.Center.Longitude);

			// after the crossing a positive longitude only moves the west edge
			east.ExtentLon(63000000);
			Assert.Equal(63000000, east.LeftLon);
			Assert.Equal(-64000000, east.RightLon);
		}
	}
}
