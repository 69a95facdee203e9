/// <summary>
/// Named tutorial steps, for callers that pass a step by name to MyScene.showTutorial.
/// </summary>
public static class TutorialManager
{
	public enum Code
	{
		/// <summary>
		/// The talk after the customer list (the handbook of customers) closes in the basic
		/// tutorial: step 60 hides the teacher while the list is open, 61 continues.
		/// </summary>
		Intro_图鉴 = 61,
	}
}
