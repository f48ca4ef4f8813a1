/// <summary>
/// Outcomes a test can report, from a wrong answer to completion.
/// </summary>
public enum TestEvent { WrongAnswer, Failed, GiveUp, Complete }
