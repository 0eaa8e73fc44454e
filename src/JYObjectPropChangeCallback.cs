/// <summary>
/// 属性值修改回调委托
/// </summary>
/// <param name="netObj"></param>
/// <param name="propName"></param>
/// <param name="oldVal"></param>
/// <param name="newVal"></param>
public delegate void JYObjectPropChangeCallback(JYObject netObj, string propName, object oldVal, object newVal);
