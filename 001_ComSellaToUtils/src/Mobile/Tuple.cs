using System;


namespace Com.SellaTo.Utils.Mobile
{
    /// <summary> Provides factory methods on the static <see cref="Tuple"/> class for
    /// creating new <see cref="Tuple{T1}"/> instances.</summary>
    static class Tuple
    {

        /// <summary>
        /// Only the one-item form has a factory; larger tuples are built with their constructors.
        /// </summary>
        public static Tuple<T1> Create<T1>(T1 item1)
        {
            return new Tuple<T1>(item1);
        }
    }

    /// <summary> A tuple of one element.</summary>
    class Tuple<T1>
    {

        /// <summary>
        /// Items are settable, and Equals and GetHashCode are not overridden, so two tuples holding
        /// equal items are still compared by reference.
        /// </summary>
        public T1 Item1 { get; set; }

        /// <summary> Intializes a new empty instance of the <see cref="Tuple{T1}"/> class.</summary>
        public Tuple() { }

        /// <summary> Intializes a new instance of the <see cref="Tuple{T1}"/> class.</summary>
        /// <param name="item1"> The value of the tuple's first component.</param>
        public Tuple(T1 item1)
        {
            this.Item1 = item1;
        }
    }
    /// <summary> A tuple of two elements</summary>
    class Tuple<T1, T2> : Tuple<T1>
    {
        /// <summary>
        /// Each larger tuple derives from the next smaller one, so a Tuple&lt;T1, T2, T3&gt; can be
        /// passed where a Tuple&lt;T1, T2&gt; or a Tuple&lt;T1&gt; is expected, exposing only the
        /// leading items.
        /// </summary>
        public T2 Item2 { get; set; }

        /// <summary> Intializes a new empty instance of the <see cref="Tuple{T1}"/> class.</summary>
        public Tuple() { }

        /// <summary> Intializes a new instance of the <see cref="Tuple{T1, T2}"/> class.</summary>
        /// <param name="item1"> The value of the tuple's first component.</param>
        /// <param name="item2"> The value of the tuple's second component.</param>
        public Tuple(T1 item1, T2 item2)
            : base(item1)
        {
            // The base constructor has already set the earlier items. The parameterless
            // constructors leave every item at its type's default value.
            this.Item2 = item2;
        }
    }
    /// <summary> A tuple with three elements</summary>
    class Tuple<T1, T2, T3> : Tuple<T1, T2>
    {
        public T3 Item3 { get; set; }

        /// <summary> Intializes a new empty instance of the <see cref="Tuple{T1}"/> class.</summary>
        public Tuple() { }

        /// <summary> Intializes a new instance of the <see cref="Tuple{T1, T2, T3}"/> class.</summary>
        /// <param name="item1"> The value of the tuple's first component.</param>
        /// <param name="item2"> The value of the tuple's second component.</param>
        /// <param name="item3"> The value of the tuple's third component.</param>
        public Tuple(T1 item1, T2 item2, T3 item3)
            : base(item1, item2)
        {
            this.Item3 = item3;
        }
    }
    /// <summary> A tuple with four elements</summary>
    class Tuple<T1, T2, T3, T4> : Tuple<T1, T2, T3>
    {
        public T4 Item4 { get; set; }

        /// <summary> Intializes a new empty instance of the <see cref="Tuple{T1}"/> class.</summary>
        public Tuple() { }

        /// <summary> Intializes a new instance of the <see cref="Tuple{T1, T2, T3, T4}"/> class.</summary>
        /// <param name="item1"> The value of the tuple's first component.</param>
        /// <param name="item2"> The value of the tuple's second component.</param>
        /// <param name="item3"> The value of the tuple's third component.</param>
        /// <param name="item4"> The value of the tuple's fourth component.</param>
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4)
            : base(item1, item2, item3)
        {
            this.Item4 = item4;
        }
    }
    /// <summary> A tuple with five elements</summary>
    class Tuple<T1, T2, T3, T4, T5> : Tuple<T1, T2, T3, T4>
    {
        public T5 Item5 { get; set; }

        /// <summary> Intializes a new empty instance of the <see cref="Tuple{T1}"/> class.</summary>
        public Tuple() { }

        /// <summary> Intializes a new instance of the <see cref="Tuple{T1, T2, T3, T4, T5}"/> class.</summary>
        /// <param name="item1"> The value of the tuple's first component.</param>
        /// <param name="item2"> The value of the tuple's second component.</param>
        /// <param name="item3"> The value of the tuple's third component.</param>
        /// <param name="item4"> The value of the tuple's fourth component.</param>
        /// <param name="item5"> The value of the tuple's fifth component.</param>
        public Tuple(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
            : base(item1, item2, item3, item4)
        {
            this.Item5 = item5;
        }
    }
}
