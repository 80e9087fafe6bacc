/// <summary>
/// Attribute that tags one field with an integer id, read through the id property.
/// </summary>
[System.AttributeUsage(System.AttributeTargets.Field, AllowMultiple = false)]
public class IDAttribute : System.Attribute
{
    public int id { get; private set; }

    public IDAttribute(int _id)
    {
        id = _id;
    }
}
