/*
 * Polls each frame until a PurchaseField exists, hands it the inspector-set fences, areas and
 * prices once, then disables itself.
 */
using UnityEngine;


public class FieldsData : MonoBehaviour 
{
	public Transform[] Areas;
	public int[] Prices;

	[Header("Fences")]
	public PurchaseField.Fences[] Terrain;

	PurchaseField pf;

	void Start () 
	{
		
	}

	void Update()
	{
		if(pf == null)
		{
			pf = FindObjectOfType<PurchaseField>();
			if(pf != null)
			{
				pf.Initialize(Terrain, Areas, Prices);
				enabled = false;
			}
		}	
	}
}
