/*
 * Represents a list that is an item inside a list, and adds to the base list the whitespace and
 * optional comma that may follow it. It is built from the token stream, where it reads past its
 * own end, and writes those two pieces in that same order, so a round trip keeps the original
 * spacing and comma.
 */
using System.Collections.Generic;
using System.IO;

namespace Halfling.TreeData
{
    public class ListedList : ListEx, IListedNode, IListedNodeEx
    {
        private List parent;
        /// <summary>
        /// Whitespace between the list's end and its comma; empty unless a comma followed.
        /// </summary>
        private Token insignificant1;
        private Token comma;

        internal ListedList(List parent, Token colon, InheritenceList inheritenceList, Token beginBracket, TreeData.Tokenizer tok, out Token out1, out Token out2)
            : base(parent, colon, inheritenceList, beginBracket, tok)
        {
            this.parent = parent;

            // Looks ahead one token, and one more if the first is whitespace, to see whether a
            // comma ends this item. Anything else that was read goes back to the caller through
            // out1 and out2: for " ," both outs are null, while for " x" out1 is " " and out2 is
            // "x".
            Token next = tok.Read();

            Token ws;
            if (next.IsInsignificant)
            {
                ws = next;

                next = tok.Read();
            }
            else
            {
                ws = string.Empty;
            }

            if (next == ",")
            {
                out1 = null;
                out2 = null;
                insignificant1 = ws;
                comma = next;
            }
            else
            {
                out1 = ws;
                out2 = next;

                insignificant1 = string.Empty;
                comma = string.Empty;
            }
        }

        bool IListedNodeEx.HasTerminatingComma
        {
            get { return comma == ","; }
            set { comma = value ? "," : string.Empty; }
        }

        public override string GetDefiningText()
        {
            return base.GetDefiningText() + insignificant1 + comma;
        }

        public override string GetSignificantText()
        {
            return base.GetSignificantText() + comma;
        }

        public override void WriteTo(TextWriter stream)
        {
            base.WriteTo(stream);

            stream.Write(this.insignificant1);
            stream.Write(this.comma);
        }

        public override void Format(IFormatter formatter)
        {
            base.Format(formatter);

            bool hasComma = this.comma == ",";

            formatter.Format(this, ref this.insignificant1, ref hasComma);

            if (hasComma)
            {
                this.comma = ",";
            }
            else
            {
                this.comma = string.Empty;
            }
        }

        public List Parent { get { return parent; } }

        internal override void setParent(Parent parent)
        {
            base.setParent(parent);
            // The cast throws if the new parent is not a List.
            this.parent = (List)parent;
        }
    }
}
