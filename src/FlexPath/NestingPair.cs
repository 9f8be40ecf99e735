/*
 * Records one bracketed pair found while scanning a query: its start offset, its position in the
 * query, a kind, and the pairs nested inside it, which callers add with AddNesting. End stays -1
 * until a caller sets it, and IsComplete tests exactly that.
 */
namespace FlexPath
{
    internal class NestingPair
    {

        public int ErasePos = -1;
        int start = 0;
        public int End;
        public int position = 0;    //position in the overall query
        public predType PairType;  
        int lastOpPos;
        System.Collections.ArrayList nestedPairs = new System.Collections.ArrayList();
        public bool isFunction = false;
        public bool isAbsolute = false;
        public int FunctionPos = -1;

        public enum predType
        {
            predicate,
            bracket,
            top,
            any
        }

        public NestingPair(int startVal, int positionVal, predType typeVal)
        {
            start = startVal;
            PairType = typeVal;
            End = -1;
            position = positionVal;
            lastOpPos = -1;
            FunctionPos = -1;
        }

        /// <summary>
        /// Leaves PairType at its default value, predicate, the first member of predType.
        /// </summary>
        public NestingPair(int startVal, int positionVal)
        {
            start = startVal;
            End = -1;
            position = positionVal;
            lastOpPos = -1;
            FunctionPos = -1;
        }
        
        public int Start
        {
            get {return start;}
        }

        public int Position
        {
            get {return position;}
        }

        public int LastOpPosition
        {
            get {return lastOpPos;}
            set {lastOpPos = value;}
        }

        /// <summary>
        /// True once End holds zero or more. Both constructors set End to -1, so a new pair is
        /// incomplete.
        /// </summary>
        public bool IsComplete
        {
            get 
            {
                return End > -1;
            }
        }

        public void AddNesting(NestingPair np)
        {
            nestedPairs.Add(np);
        }

        public System.Collections.ArrayList NestedList
        {
            get {return nestedPairs;}
        }

    }


}
