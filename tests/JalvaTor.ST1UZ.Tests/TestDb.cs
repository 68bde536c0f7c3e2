/*
 * Rebuilds the state the program has after log-in, for tests that need persistence. Open
 * initialises XmlParser, points DaoFactory at a new uniquely named database file in the temp
 * folder, creates chamber 7 with its ARM, and registers that ARM and a test user in
 * GlobalContextService. Open must run before NewArm or Save, because both go through the session
 * DaoFactory provides.
 */
using System;
using System.IO;
using JalvaTor.Framework.dao.factory;
using JalvaTor.Framework.model;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util.xml.PojoClasses;
using JalvaTor.ST1UZ.action;
using JalvaTor.ST1UZ.models;
using JalvaTor.ST1UZ.util.xml;
using NHibernate;

namespace JalvaTor.ST1UZ.Tests
{
    /// <summary>The program after log-in: a fresh temp database, a chamber (Idx 7) and its current ARM.</summary>
    internal static class TestDb
    {
        /// <summary>
        /// Passed unchanged into Arm.Settings: reference numbers from 1 to 999999, with
        /// ReferBlankNr switched on.
        /// </summary>
        public const string Settings = "ReferenceNrStart=1;ReferenceNrEnd=999999;ReferBlankNr=true";

        public static Arm Open()
        {
            XmlParser.Init();
            // The Guid in the file name gives each call an empty database of its own.
            DaoFactory.Init(Path.Combine(Path.GetTempPath(), "st1uz-test-" + Guid.NewGuid() + ".db"), typeof(Certificate).Assembly);
            Arm arm = NewArm(7, Settings);
            GlobalContextService.SetCurrentArm(arm);
            GlobalContextService.SetCurrentUser(new UserProfile { Login = "tester" });
            return arm;
        }

        public static Arm NewArm(int tppIdx, string settings)
        {
            Tpp tpp = new Tpp { Idx = tppIdx, Title = "Палата " + tppIdx };
            // The ARM takes the chamber's Idx as its own, and its armKey is derived from that Idx,
            // for example "key7".
            Arm arm = new Arm { Idx = tppIdx, Tpp = tpp, Settings = settings, ArmIcod = new ArmIcod { IcodInfo = new IcodInfo { armKey = "key" + tppIdx } } };
            ISession session = DaoFactory.GetSession();
            // The chamber is saved before the ARM that refers to it, and both are committed
            // together.
            using (ITransaction transaction = session.BeginTransaction())
            {
                session.Save(tpp);
                session.Save(arm);
                transaction.Commit();
            }
            return arm;
        }

        /// <summary>A new certificate of the current ARM with the given goods, saved as the editor saves it.</summary>
        public static Certificate Save(CertificateListAction action, params string[] titles)
        {
            // Starts from the action's new-model template with "RU" and then saves through the
            // same path the editor uses.
            Certificate certificate = action.GetNewModel("RU");
            certificate.Sender = "Отправитель";
            foreach (string title in titles)
            {
                CertificateItem item = certificate.AddCertificateItem();
                item.Title = title;
                // Every item gets origin "П", and items keep the order of titles.
                item.Origin = "П";
            }
            action.SaveCertificateFromEditor(certificate);
            return certificate;
        }
    }
}
