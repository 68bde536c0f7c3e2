namespace JalvaTor.ST1UZ.models
{
    /// <summary>A country: its code and its name in the nominative, prepositional and accusative.</summary>
    public class Acod
    {
        public string Code { get; set; }
        public string Titlei { get; set; }
        public string Titlep { get; set; }
        public string Titlev { get; set; }
    }

    public class Ecod
    {
        public int Code { get; set; }
        public string Title { get; set; }
    }

    public class Fcod
    {
        public uint Type { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
    }
}
