/*
 * While another collider stays inside this trigger, shows an instruction texture if the rifle
 * scope is off, and takes which of seven targets is selected from the collider's name. Holding F
 * or B then plays that target's forward or backward animation, unless either animation is already
 * playing or the target's x position is already on that side of 50.
 */
using UnityEngine;

[System.Serializable]
public class Gui : MonoBehaviour
{
	[System.NonSerialized]
	public static bool ShowGUI;
	public Texture2D instr;
	GUIStyle emptyStyle;
	bool CanAnimate;
	int CurrentTarget;
	GameObject[] targets;
	
	public Gui()
	{
		CanAnimate = true;
	}
	
	public void Start (){
		
		// Slots 1 to 7 match the collider numbers and slot 0 stays empty; Awake must allocate the
		// array before this runs.
		for(int i = 1;i<=7;i++)
			targets[i] = GameObject.Find("target 0" + i);
	}
	
	public void OnGUI () {
	
		if (ShowGUI) 
			GUI.Box(new Rect(50,Screen.height - instr.height - 50,instr.width,instr.height),instr, emptyStyle);
	}
	
	public void OnTriggerStay(Collider obj){
		
		if (Rifle.ScopeOff){
			ShowGUI = true;
		}
		else{
		
			ShowGUI = false;
		}
			
		switch (obj.name){
			
		  case "collider1":
			 CurrentTarget = 1;
			break;	
			
		  case "collider2":
			 CurrentTarget = 2;
			break;	
			
		case "collider3":
			 CurrentTarget = 3;
			break;	
			
		 case "collider4":
			 CurrentTarget = 4;
			break;
			
		case "collider5":
			 CurrentTarget = 5;
			break;	
			
		 case "collider6":
			 CurrentTarget = 6;
			break;	
			
		case "collider7":
			 CurrentTarget = 7;
			break;					
		}
	}
	
	public void OnTriggerExit () {
	
		ShowGUI = false;
	}
	
	public void Update () {
		
		// CurrentTarget stays 0 until a numbered collider has been inside the trigger, so the keys
		// do nothing before then.
		if (CurrentTarget != 0 && Input.GetKey(KeyCode.F))
			ForwardTarget();
		if (CurrentTarget != 0 && Input.GetKey(KeyCode.B))
			BackTarget();

	}
	
	public void ForwardTarget(){
		
		if (!targets[CurrentTarget].animation.IsPlaying("forward"+CurrentTarget) && !targets[CurrentTarget].animation.IsPlaying("backward"+CurrentTarget))
			if (targets[CurrentTarget].transform.position.x >= 50)
			{}
			else
				targets[CurrentTarget].animation.Play("forward"+CurrentTarget);
	}
	
	public void BackTarget(){
		
		if (!targets[CurrentTarget].animation.IsPlaying("forward"+CurrentTarget) && !targets[CurrentTarget].animation.IsPlaying("backward"+CurrentTarget))
			if (targets[CurrentTarget].transform.position.x <= 50)
			{}
			else
				targets[CurrentTarget].animation.Play("backward"+CurrentTarget);
	}
	
	public void Awake () {
		
		emptyStyle = new GUIStyle();
		targets = new GameObject[8];
	}

}
