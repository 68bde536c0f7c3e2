// Stand-in for the maker's framework: a chamber of commerce (TPP); Idx is its number in reference numbers.
using NHibernate.Mapping.Attributes;

namespace JalvaTor.Framework.model
{
    [Class(Table = "TPP", NameType = typeof(Tpp), Lazy = false)]
    public class Tpp : AbstractModel
    {
        [Id(0, Name = "Id", Column = "ID", TypeType = typeof(int))]
        [Generator(1, Class = "increment")]
        public virtual int Id { get; set; }

        [Property(0, Column = "IDX")]
        public virtual int Idx { get; set; }

        [Property(0, Column = "TITLE", Length = 500)]
        public virtual string Title { get; set; }

        public override string getDescription()
        {
            return Title;
        }
    }
}
