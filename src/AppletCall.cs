/// <summary>
/// An empty public class that declares no fields, methods or other behaviour.
/// </summary>
public class AppletCall
{
}
