/*
 * Holds one action: its type, plus Index, Source and Value stored as untyped objects. Next links
 * actions into a singly linked chain.
 */
namespace Params
{
    public class Action
    {
        public ActionTypes ActionType { get; set; }
        public object Index { get; set; }
        public object Source { get; set; }
        public object Value { get; set; }

        public Action Next { get; set; }

        /// <summary>
        /// Source stays null with this constructor.
        /// </summary>
        public Action(ActionTypes ActionType, string Index, string Value)
        {
            this.ActionType = ActionType;
            this.Value = Value;
            this.Index = Index;
        }
        public Action(ActionTypes ActionType, object Source, object Index, object Value)
        {
            this.ActionType = ActionType;
            this.Value = Value;
            this.Index = Index;
            this.Source = Source;
        }
        /// <summary>
        /// ActionType keeps its default value here.
        /// </summary>
        public Action(object Source, object Index, object Value)
        {
            this.Value = Value;
            this.Index = Index;
            this.Source = Source;
        }
    }
}
