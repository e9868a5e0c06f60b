/*
 * Holds one task's flags and a sequence number taken from a static counter shared by all
 * instances, so the first instance gets 0.
 */
namespace Belbeno.Oik.Modules.Cim.Documents.CimBrowser
{
    class TaskContext
    {
        static int _num;

        public bool IsSmart { get; }
        public bool IsCanceled { get; private set; }
        public bool IsFinished { get; private set; }
        public int Num { get; }

        public TaskContext(bool isSmart)
        {
            Num = _num++;
            IsSmart = isSmart;
        }

        public override string ToString() => $"{Num} IsCanceled={IsCanceled} IsFinished={IsFinished}";
        public void Cancel() => IsCanceled = true;
        public void Finish()
        {
            // Finishing also sets IsCanceled, so IsCanceled is true for both outcomes and only
            // IsFinished tells them apart.
            IsCanceled = true;
            IsFinished = true;
        }

    }
}
