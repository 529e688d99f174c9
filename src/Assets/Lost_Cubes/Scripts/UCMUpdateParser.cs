using UnityEngine;
using LitJson;

// Applies one entry of the content server's ResourceList: {"FileName": "<data file>", "Content": "<its new text>"}
// is written over the user copy, which the managers read before the bundle copy.
public class UCMUpdateParser
{
	public static void UpdateResource(JsonData resource)
	{
		string fileName = resource["FileName"].ToString();
		Utils.LogWarning("UCMUpdateParser:UpdateResource() " + fileName);
		XML.CreateUserXML(fileName, resource["Content"].ToString());
	}
}
