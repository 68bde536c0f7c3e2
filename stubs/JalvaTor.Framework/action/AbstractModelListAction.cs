// Stand-in for the maker's framework: the base of a model list screen's action, holding its
// filters (one per [CriterionElement]), sort fields and current list.
using System.Collections.Generic;
using System.Reflection;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.attribute;
using JalvaTor.Framework.util.enumeration;

namespace JalvaTor.Framework.action
{
    public abstract class AbstractModelListAction<T> where T : AbstractModel
    {
        protected T model;
        protected IList<T> list;
        protected Scroller<T> scroller = new Scroller<T>();
        protected IDictionary<string, Expression> expressions = new Dictionary<string, Expression>();
        protected IList<SortField> sortFields = new List<SortField>();

        protected AbstractModelListAction()
        {
            foreach (PropertyInfo property in typeof(T).GetProperties())
            {
                foreach (CriterionElement element in property.GetCustomAttributes<CriterionElement>())
                {
                    string name = element.expressionName ?? property.Name;
                    expressions[name] = new Expression
                    {
                        Name = name,
                        Condition = element.Condition,
                        PropertyName = property.Name,
                        FieldName = element.fieldName ?? property.Name
                    };
                }
            }
            setDefaultExpressions();
        }

        protected virtual void setDefaultExpressions()
        {
            foreach (Expression expression in expressions.Values)
                expression.ExpValue = null;
        }

        /// <summary>The named filter; an EQUALS filter on the property of that name when there is none.</summary>
        protected Expression getExpression(string name)
        {
            Expression expression;
            if (!expressions.TryGetValue(name, out expression))
            {
                expression = new Expression { Name = name, Condition = Condition.EQUALS, PropertyName = name, FieldName = name };
                expressions[name] = expression;
            }
            return expression;
        }

        protected void setSort(string fieldName, bool clear, bool first, SortField.Order order)
        {
            if (clear)
                sortFields.Clear();
            SortField sortField = new SortField { FieldName = fieldName, SortOrder = order };
            if (first)
                sortFields.Insert(0, sortField);
            else
                sortFields.Add(sortField);
        }

        public abstract T getNewModel();

        protected abstract IModelManager<T> getModelManager();

        public void setModel(T model)
        {
            this.model = model;
        }

        public void createModel()
        {
            getModelManager().createModel(model);
        }

        public void updateModel()
        {
            getModelManager().updateModel(model);
        }

        protected virtual IList<T> updateList()
        {
            scroller = getModelManager().getList(scroller, expressions, sortFields);
            list = scroller.RetList;
            return list;
        }

        /// <summary>Reloads the list with the current filters; what the list screen calls.</summary>
        public IList<T> refresh()
        {
            return updateList();
        }

        public IList<T> getList()
        {
            return list;
        }
    }
}
