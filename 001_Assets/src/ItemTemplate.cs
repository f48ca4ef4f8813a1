/*
 * An Item whose sprite is loaded from "items/<id>" when its Id is set. Start is held back until
 * the Id setter runs, so registration and terminator setup happen only once an Id is assigned.
 */
using Assets.Scripts.Quests;
using UnityEngine;

public class ItemTemplate : Item
{
	protected ResourceSprites _resourceSprites;

	public override string Id
	{
		get
		{
			return this.id;
		}
		protected set
		{
			// Needs _resourceSprites, so the Id must be set after Awake.
			_resourceSprites.SetImage(GetPath(value));
			base.Id = value;
			base.Start();
		}
	}

	private string GetPath(string itemId)
    {
		return "items" + '/' + itemId;
    }

	protected override void Start()
    {}
	
	protected override void Awake()
	{
		base.Awake();
		_resourceSprites = GetComponent<ResourceSprites>();
	}
}
