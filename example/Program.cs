// The start: issues one ST-1 certificate into st1uz.db (in the current folder) and lists the
// chamber's certificates.
using System;
using System.Linq;
using JalvaTor.Framework.dao.factory;
using JalvaTor.Framework.model;
using JalvaTor.Framework.service;
using JalvaTor.ST1UZ.action;
using JalvaTor.ST1UZ.models;
using JalvaTor.ST1UZ.util.xml;
using NHibernate;

// Init calls come first: the parser, then DaoFactory, which opens the session used below. A
// chamber and ARM are created only when none is stored, and are registered as the current context
// before the action runs. The new certificate then goes through SaveCertificateFromEditor before
// DoAction.
XmlParser.Init();
// The assembly of Certificate is passed so that the program's own mapped models are registered
// along with the framework's.
DaoFactory.Init("st1uz.db", typeof(Certificate).Assembly);
ISession session = DaoFactory.GetSession();
// This is null only while no ARM row exists, which is the first-run branch below.
Arm arm = session.QueryOver<Arm>().List().FirstOrDefault();
if (arm == null)
{
    // First run: one chamber and its ARM.
    Tpp tpp = new Tpp { Idx = 7, Title = "Торгово-промышленная палата" };
    // Settings uses "key=value" pairs joined by ";", the form that ArmSettings splits.
    arm = new Arm { Idx = 1, Tpp = tpp, Settings = "ReferenceNrStart=1;ReferenceNrEnd=999999;ReferBlankNr=true" };
    using (ITransaction transaction = session.BeginTransaction())
    {
        // The chamber is saved before the ARM because the ARM row refers to it.
        session.Save(tpp);
        session.Save(arm);
        transaction.Commit();
    }
}
GlobalContextService.SetCurrentArm(arm);
GlobalContextService.SetCurrentUser(new UserProfile { Login = Environment.UserName });

CertificateListAction action = new CertificateListAction();
Certificate certificate = action.GetNewModel("RU");
certificate.Sender = "ООО «Экспортёр», Москва";
certificate.Recipient = "ООО «Импортёр», Ташкент";
certificate.DeclaratorFio = "Иванов И. И.";
CertificateItem item = certificate.AddCertificateItem();
item.Title = "Подшипники шариковые";
item.Origin = "П";
action.SaveCertificateFromEditor(certificate);
// The status goes in as its int value; ISSUED is 2.
action.DoAction(certificate, (int) CertificateStatus.ISSUED, certificate.Expert, arm);

foreach (Certificate listed in action.refresh())
    Console.WriteLine(listed.ReferenceNo + " " + listed.GetBlankNo() + " " + listed.CertificateStatus);
