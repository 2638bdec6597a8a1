namespace NExtensions.Data
{
    public enum VisibilityCondition
    {
        IfTrue,
        IfFalse
    }
}
