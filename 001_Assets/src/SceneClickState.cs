/// <summary>
/// Scene click modes: unblocked, fully blocked, or blocked except for immortal NPCs.
/// </summary>
public enum SceneClickState
{
    UnBlocked = 0x0,
    Blocked = 0x1,
    BlockedExceptImmortalNPC = 0x2,
}   
