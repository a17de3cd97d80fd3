using System.Collections.Generic;

namespace DRAVEVIO.Robotics.RIM
{
    /// <summary>
    /// Represents dependency selection
    /// </summary>
    public sealed class DependencySelection
    {
        /// <summary>
        /// A Stack enumerates from the last item pushed to the first, so Selection lists features
        /// in reverse order of pushing.
        /// </summary>
        private readonly Stack<Feature> selection;

        /// <summary>
        /// Gets the elements.
        /// </summary>
        public IEnumerable<Feature> Selection
        {
            get { return selection; }
        }

        /// <summary>
        /// Construct an instance of <see cref="DependencySelection"/>.
        /// </summary>
        /// <param name="stack"></param>
        public DependencySelection(Stack<Feature> stack)
        {
            // The caller's stack is stored as is, so a later push or pop by the caller shows up in
            // Selection.
            this.selection = stack;
        }
    }
}
