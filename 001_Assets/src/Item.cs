/*
 * A collectable Interactable with a serialized id and model. Whenever its Id is set or it is
 * enabled, it subscribes to QuestController state and stage changes, and on each change it
 * re-checks its visibility through the controller unless it has been activated. When a trigger
 * tagged as a balloon body enters, the item is touched. If no GarbageItem overlaps it, the item
 * then disables its collider, plays a sound and saves the pickup when LegalCollectionItem allows
 * it.
 */
using System.Linq;
using Assets.Scripts.Baloon;
using UnityEngine;

public class Item : Interactable
{
	[SerializeField] protected string id;
	[SerializeField] protected GameObject model;
	public int collectableItemIndex = -1;
	public bool activationStatus = false;
	protected virtual void ChekMyVisibility()
	{
		// Activated items skip quest-driven visibility, so ActivateItem(true) keeps IsOn as it is.
		if(!string.IsNullOrEmpty(Id) && !activationStatus)
			QuestController.Instance.SetStagedObjectVisibilityAsync(this, b => IsOn = b);
	}

	protected virtual void Link()
	{
		if (string.IsNullOrEmpty(id))
		{
			return;
		}
		else if (QuestController.Instance == null)
		{
			// Retries every half second until QuestController exists.
			Invoke("Link", 0.5f);
		}
		else
		{
			QuestController.Instance.OnStateChanged += ChekMyVisibility;
			QuestController.Instance.OnStageChanged += ChekMyVisibility;
		}
	}

	protected override void Start()
	{	
		activationStatus = false;
		QuestController.Instance.AddItem(this);
		base.Start();
	}


	protected virtual void OnEnable()
	{
		Link();
	}

	private void OnDisable()
	{
		QuestController.Instance.OnStateChanged -= ChekMyVisibility;
		QuestController.Instance.OnStageChanged -= ChekMyVisibility;
	}

	public void SetId(string _id)
	{
		Id = _id;
		SetTerminator();
	}

	public override string Id
	{
		get
		{
			return id;
		}
		protected set
		{
			// Setting the Id also links the item to the controller events.
			id = value;
			Link();
		}
	}

	public override GameObject Model
	{
		get
		{
			return model;
		}
	}


	/// <summary>
	/// Pickup is blocked through Touch when garbage is nearby; the collider then stays enabled and
	/// nothing is saved.
	/// </summary>
	public virtual void OnTriggerEnter(Collider other)
	{
		if (AirBaloonController.instance.BODY_TAGS.Any(other.CompareTag))
		{
			Touch();
			if (CheckGarbageAroundItem)
			{
				return;
			}
			collider.enabled = false;
			AudioManager.instance.Play("Balloon take item");
			if (LegalCollectionItem) { 
			SaveController.Instance.CollectItemOnLevel(this.id);
			SaveController.Instance.SaveObject();
			} 
			
			
		}
	}

	/// <summary>
	/// Has side effects: for an object whose name contains "Collectable" while the balloon
	/// controller exists, it activates and hides the item and returns false. Otherwise it is true
	/// only when the level's item list contains this id and the item is either unsaved or its level
	/// version is higher than the saved one. For example, list version 2 against saved version 1
	/// gives true, while equal versions give false.
	/// </summary>
	private bool LegalCollectionItem {
		get {
			
			if (this.gameObject.name.Contains("Collectable")&&AirBaloonController.instance!=null)
			{	ActivateItem(true);
				
				Show(false);
				return false;
				
			}
			
		
			else
			{
			 var list = LevelController.FindItemsForLevel(LevelController.Instance.Level);
			if (list.Count > 0)
			{
				if (list.Exists(data => data._id == id))
				{
					var saved = SaveController.Instance.LevelProgress(LevelController.Instance.Level._id).itemsAtLevel;
					return !saved.Exists(item => item._id == id) 
						   || list.Find(data => data._id == id).version > saved.Find(item => item._id == id).version;
				}
			}
			return false; 
			}
		}
	}

	public override void Touch()
	{
		// Nearby garbage blocks the touch and plays a negative sound instead.
		if (!CheckGarbageAroundItem)
		{
			base.Touch();
		}
		else
		{
			AudioManager.instance.Play("Negative sound");
		}
	}

	public bool CheckGarbageAroundItem
	{
		get
		{
			var boxCollider = GetComponent<BoxCollider2D>();
			if (boxCollider == null)
			{
				return false;
			}
			// The box width serves as the search radius, so a size.x of 2 checks a circle of
			// radius 2 around the position.
			float radius = boxCollider.size.x;
			Collider2D[] triggers = Physics2D.OverlapCircleAll(transform.position, radius);
			return triggers.ToList().Exists(collider => collider.GetComponent<GarbageItem>());
		}
	}

	public void ActivateItem(bool state)
	{
		activationStatus = state;
	}
}
