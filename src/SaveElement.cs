/// <summary>
/// Two empty marker attributes; SaveElement tags saved members, such as
/// SaveObjectActivator.TargetActive.
/// </summary>
public class SaveElement : System.Attribute
{
	public SaveElement()
	{
	}
}

public class SaveHierarchy : System.Attribute
{
	public SaveHierarchy()
	{
	}
}
