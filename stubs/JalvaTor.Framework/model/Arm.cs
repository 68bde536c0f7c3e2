// Stand-in for the maker's framework: a workplace (ARM) of a chamber, with its settings and the
// key data set at log-in.
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.xml.PojoClasses;
using NHibernate.Mapping.Attributes;

namespace JalvaTor.Framework.model
{
    [Class(Table = "ARM", NameType = typeof(Arm), Lazy = false)]
    public class Arm : AbstractModel
    {
        [Id(0, Name = "Id", Column = "ID", TypeType = typeof(int))]
        [Generator(1, Class = "increment")]
        public virtual int Id { get; set; }

        [Property(0, Column = "IDX")]
        public virtual int Idx { get; set; }

        [ManyToOne(0, Column = "TPP", ClassType = typeof(Tpp))]
        public virtual Tpp Tpp { get; set; }

        /// <summary>"key=value" pairs separated by ";".</summary>
        [Property(0, Column = "SETTINGS")]
        public virtual string Settings { get; set; }

        public virtual ArmSettings ArmSettings
        {
            get { return new ArmSettings(Settings); }
        }

        /// <summary>Not stored: set at log-in.</summary>
        public virtual ArmIcod ArmIcod { get; set; }

        public override string getDescription()
        {
            return Idx.ToString();
        }
    }

    public class ArmSettings
    {
        private readonly MultiString settings;

        public ArmSettings(string settings)
        {
            this.settings = new MultiString(settings, ";");
        }

        public string GetString(string key)
        {
            return settings.GetStringValueByKey(key);
        }

        public int GetInt(string key)
        {
            string value = GetString(key);
            return string.IsNullOrEmpty(value) ? 0 : int.Parse(value);
        }

        public bool GetBool(string key)
        {
            string value = GetString(key);
            return value == "1" || "true".Equals(value, System.StringComparison.OrdinalIgnoreCase);
        }
    }

    public class ArmIcod
    {
        public IcodInfo IcodInfo { get; set; }
    }
}
