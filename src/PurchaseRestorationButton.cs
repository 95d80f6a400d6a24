/*
 * Deactivates its own game object as soon as Unity wakes this component.
 */
using UnityEngine;

public class PurchaseRestorationButton : MonoBehaviour
{
	void Awake()
	{
		gameObject.SetActive(false);
	}

	public void RestorePurchase()
	{
	}
}
