using UnityEngine;


/// <summary>
/// Its model is the object itself; touching it takes the item, saves, and destroys the object.
/// </summary>
public class TimedItem : Item 
{
    protected override void Start()
    {
        model = gameObject;
    }

    // I don't like it
    public override void Touch()
    {
        // Strips the "Timed_" prefix before Take, so the id must start with it; a shorter id makes
        // Remove throw.
        id = id.Remove(0, "Timed_".Length); // to understand it is timed object (it is a This_Is_KostyL_kKk_imPLementACIIi)

        Take();

        SaveController.Instance.SaveObject();
        Destroy(gameObject);
    }
}
