using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills the menu's banners from the banner list in Resources/Call To Actions/Config. The list is in
/// priority order: the first controller takes the first banner whose condition holds now, and each
/// further controller takes one at random of the other banners whose condition holds. A controller
/// left without a banner keeps its previous one, so the list should end with banners whose
/// condition is CTATrue.
/// </summary>
public class CallToActionManager : MonoBehaviour
{
    public List<CallToActionController> controllers = new List<CallToActionController>();
    public string configPath = "Call To Actions/Config";

    private Config config;

    public void SetCallToActions()
    {
        if (config == null)
        {
            config = JsonUtility.FromJson<Config>(Resources.Load<TextAsset>(configPath).text);
        }
        List<CallToAction> holding = new List<CallToAction>();
        foreach (CallToAction callToAction in config.callToActions)
        {
            CTACondition condition = (CTACondition)Activator.CreateInstance(Type.GetType(callToAction.ctaCondition));
            if (condition.CheckCondition())
            {
                holding.Add(callToAction);
            }
        }
        for (int next = 0; next < controllers.Count && holding.Count > 0; next++)
        {
            int pick = next == 0 ? 0 : UnityEngine.Random.Range(0, holding.Count);
            controllers[next].SetCallToAction(holding[pick]);
            holding.RemoveAt(pick);
        }
    }

    [Serializable]
    private class Config
    {
        public List<CallToAction> callToActions = new List<CallToAction>();
    }
}
