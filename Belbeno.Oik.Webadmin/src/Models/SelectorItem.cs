/*
 * Pairs the text shown in a drop-down with the value it selects.
 */
namespace Belbeno.Oik.Webadmin.Models
{
    public class SelectorItem<T>
    {
        public string Text { get; set; }
        public T Value { get; set; }
    }
}
