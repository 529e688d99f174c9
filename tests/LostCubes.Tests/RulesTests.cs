using System;
using System.IO;
using System.Threading.Tasks;
using System.Xml;
using LevelGenerator;
using UnityEngine;
using Xunit;

// The rules the data layer rests on: XML persistence, version order, transition parsing and easing, board formats.
public class RulesTests : IDisposable
{
	readonly string user = Path.Combine(Path.GetTempPath(), "lostcubes-rules-" + Guid.NewGuid().ToString("N"));

	public RulesTests() { Application.persistentDataPath = user; }
	public void Dispose() { if (Directory.Exists(user)) Directory.Delete(user, true); }

	[Fact]
	public void XmlRoundTripsThroughUserFolderAndAnswersMissingAndBrokenFiles()
	{
		VersionData data = new VersionData { lastUpdate = "2", seed = 7, versionId = "1.3.1" };
		XML.CreateUserXML("Sub/VersionUCM.xml", XML.SerializeObject(data, "VersionData"));
		VersionData back = (VersionData)XML.DeserializeObject(XML.LoadUserXML("Sub/VersionUCM.xml"), "VersionData");
		Assert.Equal(7, back.seed);
		Assert.Equal("1.3.1", back.versionId);

		Assert.Equal("", XML.LoadUserXML("Nothing.xml"));
		Assert.Null(XML.DeserializeObject("<VersionData><seed>x</seed>", "VersionData"));
		Assert.Contains("<VersionData", XML.SerializeObject(null, "VersionData"));
	}

	[Fact]
	public void VersionComparerOrdersByNumericParts()
	{
		VersionStringComparer c = new VersionStringComparer();
		Assert.Equal(1, c.Compare("1.10.0", "1.9.9"));
		Assert.Equal(-1, c.Compare("1.3", "1.3.1"));
		Assert.Equal(0, c.Compare("1.3.1", "1.3.1"));
		Assert.Equal(1, c.Compare("1.3.1", null));
	}

	[Fact]
	public void MathUtilsParsesTransitionVectorsAndEases()
	{
		Vector4 v = MathUtils.ParseVector4("1.5, -2,3");
		Assert.Equal(new Vector4(1.5f, -2, 3, 0), v);
		Assert.Equal(0f, MathUtils.EaseInOutQuad(0, 10, 0));
		Assert.Equal(5f, MathUtils.EaseInOutQuad(0, 10, 0.5f));
		Assert.Equal(10f, MathUtils.EaseInOutQuad(0, 10, 1));
		Assert.True(MathUtils.EaseInOutQuad(0, 10, 0.25f) < 2.5f);
		Assert.Equal(7.5f, MathUtils.GetEaseEquationByName("Linear", "x.xml")(0, 10, 0.75f));
		Assert.Equal(2.5f * 2.5f / 5, MathUtils.GetEaseEquationByName("Unknown", "x.xml")(0, 10, 0.25f));
	}

	[Fact]
	public void TransitionsRunEveryNodeToItsEndAndBearMissingParentsAndFormattedNumbers()
	{
		GameObject go = new GameObject("Moved");
		Transition t = go.AddComponent<Transition>();
		t.XMLFile = "";
		TransitionNode move = t.AddNode("Move");
		move.type = TRANS_TYPE.POSITION;
		move.target = new Vector4(0, 100, 0, 0);
		move.duration = 30;
		t.AddNode("Wait").type = TRANS_TYPE.NONE;
		t.Init();
		t.JumpToFinish();
		Assert.Equal(100f, go.transform.localPosition.y);

		Transition empty = new GameObject("Empty").AddComponent<Transition>();
		empty.XMLFile = "";
		empty.Init();
		Assert.True(Task.Run(empty.JumpToFinish).Wait(5000), "JumpToFinish on no nodes never ends");

		XmlDocument doc = new XmlDocument();
		doc.LoadXml("<TransitionNode><type>PARENT</type><target>NoSuchObject</target></TransitionNode>");
		TransitionNode detach = new TransitionNode();
		foreach (XmlNode x in doc.DocumentElement.ChildNodes) detach.ParseXmlNode(x, "t.xml");

		GameObject label = new GameObject("Score");
		tk2dTextMesh text = label.AddComponent<tk2dTextMesh>();
		text.text = "1,200";
		Transition counter = label.AddComponent<Transition>();
		counter.XMLFile = "";
		TransitionNode count = counter.AddNode("Count");
		count.type = TRANS_TYPE.NUMBER;
		count.textFormat = "#,0";
		count.target = new Vector4(2000, 0, 0, 0);
		count.duration = 30;
		count.startTime = -1;
		counter.Init();
		counter.ActivateNode("Count");
		counter.JumpToFinish();
		Assert.Equal("2,000", text.text);
	}

	[Fact]
	public void BinaryLevelReadsOneBasedPointsAtItsOffset()
	{
		// size byte, count 2, offsets of level 1 and 2, then level 2: one line of 3 points (x,y) = (1,1) (2,1) (2,2)
		byte[] data = { 0x55, 2, 0, 0, 0, 13, 0, 0, 0, 14, 0, 0, 0, 0, 1, 3, 0x11, 0x12, 0x22 };
		BLevel level = BinaryLoad.ReadLevel(data, 2);
		Assert.Equal(5u, level.Width);
		Assert.Single(level.Lines);
		Assert.Equal(new Point(2, 1), level.Lines[0].Points[1]);
		Assert.Equal(new Point(2, 2), level.Lines[0].Points[2]);
		Assert.Empty(BinaryLoad.ReadLevel(data, 1).Lines);
	}

	[Fact]
	public void PathDataPacksColumnAndRowAndConvertsOneBasedPoints()
	{
		PathData path = new PathData();
		path.Setup(new System.Collections.Generic.List<Point> { new Point(1, 1), new Point(5, 3) });
		Assert.Equal("2:0,262146", path._data);
		int[,] p = path.points;
		Assert.Equal(4, p[1, 0]);
		Assert.Equal(2, p[1, 1]);
		path.Reset();
		Assert.Null(path.points);
	}
}
