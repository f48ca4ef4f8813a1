/// <summary>
/// Energy categories: card, theme, test, purchase and quest.
/// </summary>
public enum ManagerEnergy { Card, Theme, Test, Purchase, Quest }
