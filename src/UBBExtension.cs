/*
 * Extends the FairyGUI UBB parser with the tags in TAGS: the constructor maps each key to
 * OnTag_Fun, which replaces the tag with its table text, so br becomes a newline.
 */
using System.Collections.Generic;
using FairyGUI.Utils;

public class UBBExtension : UBBParser
{
	static UBBExtension _instance;
	public static UBBExtension inst
	{
		get
		{
			if(_instance==null)
			{
				_instance=new UBBExtension();
			}
			return _instance;
		}
	}
	private static Dictionary<string, string> TAGS = new Dictionary<string, string>() {
		{"br", "\n"}
	};


	//替换单个标记
	private string OnTag_Fun(string tagName, bool end, string attr)
	{
		return TAGS[tagName];
	}

	public UBBExtension()
	{
		foreach(var pair in TAGS)
		{
			handlers[pair.Key]=OnTag_Fun;
		}
	}
	

}
