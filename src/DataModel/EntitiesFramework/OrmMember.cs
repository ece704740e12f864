using System;
using System.Dynamic;
using System.Linq.Expressions;

namespace Melradex.DataModel.EntitiesFramework
{
    /// <summary>
    /// Stands for the x of a lambda over dynamic and records what it reads: x => x.project gives
    /// the name "project", x => x.proj_id == 5 gives the condition proj_id = 5.
    /// </summary>
    internal sealed class OrmMember : DynamicObject
    {
        private static readonly OrmMember Root = new OrmMember(null);

        private OrmMember(string name)
        {
            Name = name;
        }

        internal string Name { get; }

        internal static string NameOf(Func<dynamic, object> member)
        {
            return ((OrmMember)member(Root)).Name;
        }

        internal static OrmCondition ConditionOf(Func<dynamic, object> condition)
        {
            return (OrmCondition)condition(Root);
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            result = new OrmMember(binder.Name);
            return true;
        }

        public override bool TryBinaryOperation(BinaryOperationBinder binder, object arg, out object result)
        {
            result = binder.Operation == ExpressionType.Equal ? new OrmCondition(Name, arg) : null;
            return result != null;
        }
    }

    /// <summary>
    /// A column compared with a value, as a Where clause takes it.
    /// </summary>
    internal sealed class OrmCondition
    {
        internal OrmCondition(string column, object value)
        {
            Column = column;
            Value = value;
        }

        internal string Column { get; }

        internal object Value { get; }
    }
}
