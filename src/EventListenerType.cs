/// <summary>
/// 代码移自Pf.EventListenerType，请修改时注意是否对Pf.*也修改的必要性
/// </summary>
public enum EventListenerType
{
    /// <summary>
    /// Values are implicit from 0 in declaration order. Inserting a member renumbers every later
    /// one, so add new members at the end.
    /// </summary>
    onClick,        //点击
    onRightClick,        //点击
    onTouchBegin,        //触摸开始
    onTouchMove,        //触摸移动
    onTouchEnd,        //触摸结束
    onRollOver,        //滑过
    onRollOut,        //滑出
    onAddedToStage,        //显示对象被添加到场景
    onRemovedFromStage,    //显示对象被移出场景
    onKeyDown,        //键被按下
    onClickLink,        //图文混排中的链接被点击

    onPositionChanged,        //显示对象的位置发生变化，注意不是相对于父级的位置，而是相对于最外层Global的。布局发生改变时，不会触发
    onSizeChanged,        //显示对象的大小发生变化，一定是执行了xxSizeChanged才触发的

    onDragStart,        //拖动开始
    onDragMove,        //拖动进行中
    onDragEnd,        //拖动结束
    onDrop,        //拖动结束，发生在拖动者被放到了接受者的位置上时

    OnGearStop,     //控制器停止，一定是控制器或者有控制器导致动画播放停止了，才会触发。
}
