using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Serializable data for one banner; saved configs are read into it by field name, so a renamed
/// field empties existing saved configs.
/// </summary>
[System.Serializable]
public class CallToAction
{
	public string name = "NewCallToAction";
	public string textKey = "NONE";
	public float textWidth = 600;
	/// <summary>
	/// Each entry is a session info key; its value fills {0}, {1}… in the text, image and
	/// background names in list order.
	/// </summary>
	public List<string> textParameters;
	public float textPositionX;
	public string leftImage = string.Empty;
	public Vector2 leftImageOffset = Vector2.zero;
	public string rightImage = string.Empty;
	public Vector2 rightImageOffset = Vector2.zero;
	public bool interactable = true;
	public string background = "box";
	public bool isBig;
	/// <summary>
	/// Must name a type that resolves through Type.GetType and implements CTAAction, since the
	/// controller creates it by reflection.
	/// </summary>
	public string ctaAction = "CTACoinBox";
	public string ctaActionParameter = "300";
	public string ctaCondition = "CTATrue";
	
	public CallToAction()
	{
		textParameters = new List<string>();	
	}		
}
