namespace AppBaseNs.UiBlocks.ContextMenuNs
{
    public partial class CheckableItem
    {
        private Action<bool> _isCheckedChangedHook;

        public CheckableItem() : this(false) { }

        /// <summary>The radio group the item was added to (null outside a group): the menu chains its items through it.</summary>
        public RadioGroupItem RadioGroup => _group;

        /// <summary>Runs after the user sets the state, with the state shown.</summary>
        public CheckableItem SetIsCheckedChangedHook(Action<bool> hook)
        {
            _isCheckedChangedHook = hook;
            return this;
        }
    }
}
