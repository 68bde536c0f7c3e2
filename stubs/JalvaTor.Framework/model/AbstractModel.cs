// Stand-in for the maker's framework: the base of every model. It has no public properties, so
// XmlSerializer writes only the model's own.
namespace JalvaTor.Framework.model
{
    public abstract class AbstractModel
    {
        public virtual object Clone()
        {
            return MemberwiseClone();
        }

        public abstract string getDescription();
    }
}
