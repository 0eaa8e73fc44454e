/*
 * Registers FairyGUI extension classes for two Common package items, sets customBold on one font,
 * and passes UBB text through the shared UBBExtension parser.
 */
using UnityEngine;
using FairyGUI;

public class GUIExtension
{
	public static void InitItemExtensions()
	{
		UIObjectFactory.SetPackageItemExtension("ui://Common/CommonPop",typeof(CommonPop));
		UIObjectFactory.SetPackageItemExtension("ui://Common/FoldPanel",typeof(FoldPanel));
	}

	public static void InitFontExtensions()
	{
		FontManager.GetFont("Yuanti SC").customBold=true;
	}

	public static string UBB_Parser(string content)
	{
		return UBBExtension.inst.Parse(content);
	}
}
