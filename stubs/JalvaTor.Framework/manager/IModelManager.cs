// Stand-in for the maker's framework: the model managers over the session of DaoFactory.
using System;
using System.Collections;
using System.Collections.Generic;
using JalvaTor.Framework.dao.factory;
using JalvaTor.Framework.model;
using JalvaTor.Framework.util;
using JalvaTor.Framework.util.enumeration;
using NHibernate;
using NHibernate.Criterion;
using NHibernate.Metadata;
using Expression = JalvaTor.Framework.util.Expression;

namespace JalvaTor.Framework.manager
{
    public interface IModelManager<T> where T : AbstractModel
    {
        T findModelById(int id);
        void createModel(T model);
        void updateModel(T model);
        Scroller<T> getList(Scroller<T> scroller, IDictionary<string, Expression> expressions, IList<SortField> sortFields);
    }

    public abstract class AbstractModelManager<T> : IModelManager<T> where T : AbstractModel
    {
        public virtual T findModelById(int id)
        {
            return DaoFactory.GetSession().Get<T>(id);
        }

        public virtual void createModel(T model)
        {
            InTransaction(session => session.Save(model));
        }

        public virtual void updateModel(T model)
        {
            InTransaction(session => session.SaveOrUpdate(model));
        }

        public virtual Scroller<T> getList(Scroller<T> scroller, IDictionary<string, Expression> expressions, IList<SortField> sortFields)
        {
            scroller.RetList = CreateCriteria(expressions, sortFields).List<T>();
            return scroller;
        }

        protected void InTransaction(Action<ISession> work)
        {
            ISession session = DaoFactory.GetSession();
            using (ITransaction transaction = session.BeginTransaction())
            {
                work(session);
                transaction.Commit();
            }
        }

        /// <summary>
        /// A criteria query with one restriction per expression that has a value and names a
        /// mapped, non-collection property of T, ordered by the sort fields in their sequence.
        /// </summary>
        protected ICriteria CreateCriteria(IDictionary<string, Expression> expressions, IList<SortField> sortFields)
        {
            ISession session = DaoFactory.GetSession();
            IClassMetadata metadata = session.SessionFactory.GetClassMetadata(typeof(T));
            ICriteria criteria = session.CreateCriteria(typeof(T));
            foreach (Expression expression in expressions.Values)
            {
                object value = expression.ExpValue;
                if (value == null || (value is IList && ((IList) value).Count == 0))
                    continue;
                int index = Array.IndexOf(metadata.PropertyNames, expression.PropertyName);
                if (index < 0 || metadata.PropertyTypes[index].IsCollectionType)
                    continue;
                criteria.Add(GetCriterion(expression.Condition, expression.PropertyName, value));
            }
            foreach (SortField sortField in sortFields)
                criteria.AddOrder(new Order(sortField.FieldName, sortField.SortOrder == SortField.Order.ASC));
            return criteria;
        }

        private static ICriterion GetCriterion(Condition condition, string property, object value)
        {
            switch (condition)
            {
                case Condition.EQUALS_IGNORECASE:
                    return Restrictions.Eq(property, value).IgnoreCase();
                case Condition.LIKE:
                    return Restrictions.Like(property, value);
                case Condition.LIKEFORWARD:
                    return Restrictions.Like(property, (string) value, MatchMode.Start);
                case Condition.LIKEANY:
                    return Restrictions.Like(property, (string) value, MatchMode.Anywhere);
                case Condition.BIGGER_EQUALTHAN:
                    return Restrictions.Ge(property, value);
                case Condition.SMALLER_EQUALTHAN:
                    return Restrictions.Le(property, value);
                default:
                    return Restrictions.Eq(property, value);
            }
        }
    }
}
