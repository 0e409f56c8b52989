/*
 * Stacks status-effect icon objects in a row under this object. Adding reparents an icon and keeps
 * its local scale. Every add or remove lays the list out again from the tray's world position, and
 * each next icon moves by 1.1 times the previous icon's 2D collider size along x or y. The
 * direction sign comes from isDirectionPositive.
 */
using UnityEngine;
using System.Collections.Generic;

public class StatusEffectsIconTray : MonoBehaviour{

	public bool isHorizontal = true;
	public bool isDirectionPositive = true;

    private List<GameObject> iconList = new List<GameObject>();
    
    // Use this for initialization
    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    public void AddToTray(GameObject statusEffectIcon)
    {

        // Assigning transform.parent keeps the world scale and changes localScale, so the scale is
        // saved here and restored after reparenting. The icon then keeps its own scale relative to
        // the tray.
        Vector3 oldLocalScale = statusEffectIcon.transform.localScale;
        statusEffectIcon.transform.parent = this.transform;
        statusEffectIcon.transform.localScale = oldLocalScale;  
              
        iconList.Add(statusEffectIcon);
        UpdateTray();   
    }

    public void RemoveFromTray(GameObject statusEffectIcon){
        // Only icons held in the list are destroyed. The layout is redone either way.
        if (iconList.Contains(statusEffectIcon)){
            iconList.Remove(statusEffectIcon);
            Destroy(statusEffectIcon);
        }
        UpdateTray();
    }

    private void UpdateTray(){
        Vector3 newPosition = this.transform.position;
        foreach (GameObject statusEffect in iconList){
            // Entries destroyed elsewhere compare equal to null and are skipped without taking a
            // slot.
            if (statusEffect == null){
                continue;
            }
            statusEffect.transform.position = newPosition;

            // An icon with no 2D collider is placed but does not move the position on, so the next
            // icon lands on top of it.
            if (statusEffect.collider2D){

                if (this.isHorizontal){
                    if (this.isDirectionPositive){
                        // For example, an icon 0.5 wide moves the next one 0.55 along, which
                        // leaves a gap of 10% of its width.
                        newPosition = newPosition + new Vector3(statusEffect.collider2D.bounds.size.x * 1.1f, 0.0f, 0.0f);
                    } else {
                        newPosition = newPosition + new Vector3(statusEffect.collider2D.bounds.size.x * -1.1f, 0.0f, 0.0f);
                    }

                } else {
                    if (this.isDirectionPositive){
                        newPosition = newPosition + new Vector3(0.0f, statusEffect.collider2D.bounds.size.y * 1.1f, 0.0f);
                    } else {
                        newPosition = newPosition + new Vector3(0.0f, statusEffect.collider2D.bounds.size.y * -1.1f, 0.0f);
                    }
                }
            }

            
        }
    }
}
