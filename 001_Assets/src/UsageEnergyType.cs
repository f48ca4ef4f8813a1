/// <summary>
/// What energy is spent on: unlocking a theme or a card.
/// </summary>
public enum UsageEnergyType { UnlockTheme, UnlockCard }
