/*
 * Two plain holders for four or five values of any types. The five-value type extends the
 * four-value one, so it can be used wherever the four-value type is expected. Each value sits in a
 * public settable property.
 */
namespace PrinoVex.Web.MigrationHandler
{
    /// <summary>
    /// Values sent together as one JSON object to the licence service.
    /// </summary>
    public class SerializableKeyValuePair<T1, T2, T3, T4>
    {
        public T1 Item1 { get; set; }
        public T2 Item2 { get; set; }
        public T3 Item3 { get; set; }
        public T4 Item4 { get; set; }

        public SerializableKeyValuePair(T1 Item1, T2 Item2, T3 Item3, T4 Item4)
        {
            // The "this." prefix is needed because each parameter has the same name as its
            // property; without it, each line would assign the parameter to itself and leave the
            // property unset.
            this.Item1 = Item1;
            this.Item2 = Item2;
            this.Item3 = Item3;
            this.Item4 = Item4;
        }
    }

    public class SerializableKeyValuePair<T1, T2, T3, T4, T5> : SerializableKeyValuePair<T1, T2, T3, T4>
    {
        public T5 Item5 { get; set; }

        /// <summary>
        /// The base constructor sets Item1 to Item4 before Item5 is set here.
        /// </summary>
        public SerializableKeyValuePair(T1 Item1, T2 Item2, T3 Item3, T4 Item4, T5 Item5)
            : base(Item1, Item2, Item3, Item4)
        {
            this.Item5 = Item5;
        }
    }
}
