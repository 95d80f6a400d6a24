using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fills the menu's banners from the banner list in Resources/Call To Actions/Config. The list is in
/// priority order: each banner whose condition holds now goes to the next free controller, until
/// every controller has one. A controller left without a banner keeps its previous one, so the list
/// should end with banners whose condition is CTATrue.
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
        int next = 0;
        for (int i = 0; i < config.callToActions.Count && next < controllers.Count; i++)
        {
            CallToAction callToAction = config.callToActions[i];
            CTACondition condition = (CTACondition)Activator.CreateInstance(Type.GetType(callToAction.ctaCondition));
            if (condition.CheckCondition())
            {
                controllers[next].SetCallToAction(callToAction);
                next++;
            }
        }
    }

    [Serializable]
    private class Config
    {
        public List<CallToAction> callToActions = new List<CallToAction>();
    }
}
