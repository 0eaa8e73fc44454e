/// <summary>
/// Wraps one PropertyChangeData value in a single public field.
/// </summary>
public class PropertyChange {
    public PropertyChangeData propertyChange;
}
