using QuickGraph;

namespace WelnoVex.Models
{
    /// <summary>
    /// The Process model
    /// </summary>
    public sealed class ProcessModel : ModelBase
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public ProcessModel() : base(null, null, null)
        {
        }

        /// <summary>
        /// Full constructor
        /// </summary>
        /// <param name="zenmerexModel">Parent Zenmerex model the process occurs in</param>
        public ProcessModel(VascoModel zenmerexModel) : base(zenmerexModel, null, null)
        {
        }
    }
}
