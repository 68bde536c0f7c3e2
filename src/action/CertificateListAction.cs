/*
 * Provides the certificate list screen's actions: filtering and sorting the list, building new
 * certificates, and routing editor saves and status changes to the certificate manager. Every
 * builder (new, from template, duplicate, simulated) first needs a current arm and, except for
 * duplicates, a current user from GlobalContextService, and it fills arm-dependent fields from
 * that arm's ArmSettings. Listing uses the inherited expressions, sortFields, scroller and list
 * state, and GetExpressions and GetListForExcel expose the same state. Editor saves must call
 * setModel before the inherited createModel or updateModel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using JalvaTor.ST1UZ.models;
using JalvaTor.ST1UZ.manager;
using JalvaTor.Framework.action;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.Framework.service;
using JalvaTor.Framework.util;
using JalvaTor.Framework.exception;
using JalvaTor.ST1UZ.util.npoi;
using Expression = JalvaTor.Framework.util.Expression;
using JalvaTor.Framework.util.enumeration;
using System.IO;

namespace JalvaTor.ST1UZ.action
{
	public class CertificateListAction : AbstractModelListAction<Certificate>
	{
		public CertificateListAction()
			: base()
		{
			// The default sort puts the list in descending order on CreatedModified.
			this.setSort("CreatedModified", true, true, SortField.Order.DESC);
		}

		protected override void setDefaultExpressions()
		{
			base.setDefaultExpressions();
			// The default created-date filter runs from DateUtil's three-years-ago value to its
			// end-of-current-quarter value.
			this.getExpression("CreatedFrom").ExpValue = DateUtil.Get3YearsAgo();
			this.getExpression("CreatedTo").ExpValue = DateUtil.GetEndOfCurrentQuarter();
			if (GlobalContextService.GetCurrentArm() != null) {
				// The pattern is "RUUZ_", then the arm's Tpp index padded to three digits, then
				// "%"; for example, Idx 7 gives "RUUZ_007%".
				this.getExpression("ReferenceNo").ExpValue = "RUUZ_" + GlobalContextService.GetCurrentArm().Tpp.Idx.ToString("000") + "%";
			}
		}

		/// <summary>
		/// Throws AppException when there is no current arm or user. The reference number is
		/// generated within the arm's ReferenceNrStart..ReferenceNrEnd range. The blank number is
		/// generated only when ReferBlankNr is set, and is otherwise 0. Issued and Declaration both
		/// get the start of today.
		/// </summary>
		public Certificate GetNewModel(string countryIssued)
		{
			Arm currentArm = GlobalContextService.GetCurrentArm();
			if (currentArm == null) {
				throw new AppException("error_current_armundefined");
			}
			UserProfile currentUser = GlobalContextService.GetCurrentUser();
			if (currentUser == null) {
				throw new AppException("error_current_userundefined");
			}
			Certificate certificate = new Certificate();
			ICertificateManager certificateManager = (ICertificateManager) this.getModelManager();
			certificate.Arm = currentArm;
			certificate.ReferenceNo = certificateManager.GenerateReferenceNr(currentArm, countryIssued, currentArm.ArmSettings.GetInt("ReferenceNrStart"), currentArm.ArmSettings.GetInt("ReferenceNrEnd"));
			certificate.BlankNo = currentArm.ArmSettings.GetBool("ReferBlankNr") ? certificateManager.GenerateBlankNr(currentArm) : 0;
			certificate.Issued = DateUtil.BeginOfDay(DateTime.Now);
			certificate.Declaration = DateUtil.BeginOfDay(DateTime.Now);
			// A non-empty TppInfo setting takes priority over the Tpp title, and likewise the
			// Expert setting over the user's login.
			certificate.TppInfo = string.IsNullOrEmpty(currentArm.ArmSettings.GetString("TppInfo")) ? currentArm.Tpp.Title : currentArm.ArmSettings.GetString("TppInfo");
			certificate.Expert = string.IsNullOrEmpty(currentArm.ArmSettings.GetString("Expert")) ? currentUser.Login : currentArm.ArmSettings.GetString("Expert");
			ICodAManager codaManager = new CodAManager();
			Acod countryIssuedInfo = codaManager.GetAcodByCode(countryIssued);
			// An unknown country code leaves MadeIn as an empty string, not null.
			certificate.MadeIn = countryIssuedInfo != null ? countryIssuedInfo.Titlep : "";
			certificate.ForCountry = "Республике Узбекистан";

			return certificate;
		}

		/// <summary>
		/// Returns null when no certificate has the given id. Otherwise it clones the template and
		/// resets the per-issue fields in the same way GetNewModel sets them.
		/// </summary>
		public Certificate GetNewModelByTemplate(int certificateId, string countryIssued)
		{
			Arm currentArm = GlobalContextService.GetCurrentArm();
			if (currentArm == null) {
				throw new AppException("error_current_armundefined");
			}
			UserProfile currentUser = GlobalContextService.GetCurrentUser();
			if (currentUser == null) {
				throw new AppException("error_current_userundefined");
			}
			ICertificateManager certificateManager = (ICertificateManager) this.getModelManager();
			Certificate certificateTemplate = certificateManager.findModelById(certificateId);
			if (certificateTemplate == null) {
				return null;
			}
			Certificate certificate = certificateTemplate.Clone();
			// The template's reference number is kept only when both hold: its year digit equals
			// DateUtil.GetLastNumOfYear() and the template is CORRUPTED. In every other case a
			// fresh number is generated.
			if (!(certificate.GetRefNoYNr() == DateUtil.GetLastNumOfYear() && certificateTemplate.Status == (int) CertificateStatus.CORRUPTED)) {
				certificate.ReferenceNo = certificateManager.GenerateReferenceNr(currentArm, countryIssued, currentArm.ArmSettings.GetInt("ReferenceNrStart"), currentArm.ArmSettings.GetInt("ReferenceNrEnd"));
			}
			// The status is reset to CREATED whatever the template's status was.
			certificate.Status = (int) CertificateStatus.CREATED;
			certificate.Arm = currentArm;
			certificate.BlankNo = currentArm.ArmSettings.GetBool("ReferBlankNr") ? certificateManager.GenerateBlankNr(currentArm) : 0;
			certificate.Issued = DateUtil.BeginOfDay(DateTime.Now);
			certificate.Declaration = DateUtil.BeginOfDay(DateTime.Now);
			certificate.TppInfo = string.IsNullOrEmpty(currentArm.ArmSettings.GetString("TppInfo")) ? currentArm.Tpp.Title : currentArm.ArmSettings.GetString("TppInfo");
			certificate.Expert = string.IsNullOrEmpty(currentArm.ArmSettings.GetString("Expert")) ? currentUser.Login : currentArm.ArmSettings.GetString("Expert");
			ICodAManager codaManager = new CodAManager();
			// The template's MadeIn title is mapped back to a code through the Titlep field. When
			// a code is found, the title is re-read from that code; when none is found, MadeIn
			// falls back to the countryIssued argument.
			string code = GetCodeByTitle(certificateTemplate.MadeIn, "Titlep");
			if (!String.IsNullOrEmpty(code)) {
				Acod madeinInfo = codaManager.GetAcodByCode(code);
				certificate.MadeIn = madeinInfo != null ? madeinInfo.Titlep : "";
			} else {
				Acod countryIssuedInfo = codaManager.GetAcodByCode(countryIssued);
				certificate.MadeIn = countryIssuedInfo != null ? countryIssuedInfo.Titlep : "";
			}
			certificate.ForCountry = "Республике Узбекистан";
			return certificate;
		}

		public override Certificate getNewModel()
		{
			return new Certificate();
		}

		protected override IModelManager<Certificate> getModelManager()
		{
			return CertificateManager.Instance;
		}

		/// <summary>
		/// Id 0 marks an unsaved certificate. Only updates stamp Modified.
		/// </summary>
		public void SaveCertificateFromEditor(Certificate certificate)
		{
			ICertificateManager certificateManager = (ICertificateManager) this.getModelManager();

			bool createNew = certificate.Id == 0;

			int idx = 0;
			// Items are renumbered 0, 1, 2… in their current list order, so any earlier Idx values
			// are replaced.
			foreach (CertificateItem item in certificate.Items) {
				item.Idx = idx;
				idx++;
			}

			if (createNew) {
				this.setModel(certificate);
				this.createModel();
			} else {
				certificate.Modified = DateTime.Now;
				this.setModel(certificate);
				this.updateModel();
			}
		}

		/// <summary>
		/// When a current arm exists, it always overrides the Arm filter.
		/// </summary>
		protected override IList<Certificate> updateList()
		{
			Arm currentArm = GlobalContextService.GetCurrentArm();
			if (currentArm != null) {
				getExpression("Arm").ExpValue = currentArm;
			}
			object contractExist = this.getExpression("ContractExist").ExpValue;
			IList items = (IList) this.getExpression("CertificateItem.Title").ExpValue;
			// A non-empty item-title list or any ContractExist value switches to the manager's
			// search query. The returned scroller and list are stored in the inherited fields, as
			// base.updateList does for the plain case.
			if ((items != null && items.Count > 0) || contractExist != null) {
				scroller = CertificateManager.Instance.GetListForSearch(scroller, expressions, sortFields);
				list = scroller.RetList;
				return list;
			}
			return base.updateList();
		}

		/// <summary>
		/// Both uniqueness checks run before any status change, so a duplicate blank or reference
		/// number throws AppValidateException and nothing is changed. Only the ISSUED, CANCELED,
		/// CORRUPTED and EXIST statuses are handled; any other newStatus returns null.
		/// </summary>
		public Certificate DoAction(Certificate certificate, int newStatus, string expert, Arm arm)
		{
			Certificate result = null;
			ICertificateManager certificateManager = (ICertificateManager) this.getModelManager();


			if (!certificateManager.CheckUniqueBlankNo(certificate.BlankNo, false)) {
				throw new AppValidateException("error_certificate_validate_blankNo_exsist");
			}
			if (!certificateManager.CheckUniqueReferenceNo(certificate.ReferenceNo, certificate.Arm.Tpp.Idx.ToString("000"), false)) {
				throw new AppValidateException("error_certificate_validate_referenceNo_exsist");
			}
			// The old status is captured before the manager call so that the issue and
			// issue-return operations receive the prior state.
			CertificateStatus oldStatus = certificate.CertificateStatus;
			if (newStatus == (int) CertificateStatus.ISSUED) {
				result = certificateManager.DoIssueOnline(certificate, expert, arm, oldStatus);
			}
			if (newStatus == (int) CertificateStatus.CANCELED) {
				certificate.Modified = DateTime.Now;
				result = certificateManager.DoCancel(certificate, expert, arm);
			}
			if (newStatus == (int) CertificateStatus.CORRUPTED) {
				certificate.Modified = DateTime.Now;
				result = certificateManager.DoCorrupt(certificate, expert, arm);
			}
			if (newStatus == (int)CertificateStatus.EXIST) {
				// A return to EXIST stamps Created, whereas cancel and corrupt stamp Modified.
				certificate.Created = DateTime.Now;
				result = certificateManager.DoIssueReturnOnline(certificate, expert, arm, oldStatus);
			}
			return result;
		}

		/// <summary>
		/// An AppException from the lookup propagates unchanged. Any other exception is wrapped in
		/// an AppException keyed error_coda_define_titlebycode.
		/// </summary>
		public string GetCodeByTitle(string title, string caseField) 
		{
			string code;
			try
			{
				ICodAManager codaManager = new CodAManager();
				code = codaManager.GetCodeByTitle(title, caseField);
			}
			catch (AppException ke)
			{
				throw ke;
			}
			catch (Exception e)
			{
				throw new AppException("error_coda_define_titlebycode", e);
			}
			return code;
		}


		public bool IsEmptyCertificateTable(Arm arm)
		{
			// updateList replaces this Arm filter with the current arm whenever one is set, and
			// the filter and list stay changed after the call.
			getExpression("Arm").ExpValue = arm;
			IList<Certificate> certificates = updateList();
			return certificates.Count == 0;
		}


		public void DeleteCertificates(Arm arm, DateTime cleanDate)
		{
			ICertificateManager certificateManager = (ICertificateManager) this.getModelManager();
			certificateManager.DeleteCertificates(arm, cleanDate);
		}

		public void CreateArchive(string uploadPath, CertificateType type)
		{
			ICertificateManager certificateManager = (ICertificateManager) this.getModelManager();
			certificateManager.CreateArchive(GlobalContextService.GetCurrentArm(), uploadPath, type);
		}

		/// <summary>
		/// Sets the arm, type, blank number, reference number and status 12 directly from the
		/// arguments, without generating any numbers. It does not set Issued, Declaration or
		/// MadeIn.
		/// </summary>
		public Certificate SimDocumentPrepare(Certificate certificate, int blankNo, string refNo, CertificateType type)
		{
			Arm currentArm = GlobalContextService.GetCurrentArm();
			if (currentArm == null) {
				throw new AppException("error_current_armundefined");
			}
			UserProfile currentUser = GlobalContextService.GetCurrentUser();
			if (currentUser == null) {
				throw new AppException("error_current_userundefined");
			}

			certificate.Arm = currentArm;
			certificate.CertificateType = type;
			certificate.BlankNo = blankNo;
			certificate.ReferenceNo = refNo;
			certificate.Status = 12;
			certificate.TppInfo = string.IsNullOrEmpty(currentArm.ArmSettings.GetString("TppInfo")) ? currentArm.Tpp.Title : currentArm.ArmSettings.GetString("TppInfo");
			certificate.Expert = string.IsNullOrEmpty(currentArm.ArmSettings.GetString("Expert")) ? currentUser.Login : currentArm.ArmSettings.GetString("Expert");

			return certificate;
		}

		public bool IsFreeReferenceNrInRange(Arm arm, int refNrStart, int refNrEnd)
		{
			// A range with equal bounds is rejected as well; for example, 100..100 throws
			// ReferenceNrGenerateException.
			if (refNrStart >= refNrEnd) {
				throw new ReferenceNrGenerateException("error_wrong_referencenr_range");
			}

			ICertificateManager certificateManager = (ICertificateManager) this.getModelManager();
			int nextReferenceNr = certificateManager.GenerateNextReferenceNr(arm, refNrStart, refNrEnd);
			// The bounds are inclusive; for example, with a range of 1..500, a next number of 500
			// returns true and 501 returns false.
			return nextReferenceNr >= refNrStart && nextReferenceNr <= refNrEnd;
		}

		public void GetRelatedCertificates(Certificate certificate)
		{
			// The result goes into the inherited list field rather than being returned.
			list  = ((ICertificateManager) this.getModelManager()).GetRelatedCertificates(certificate);
		}

		public Certificate CreateDuplicateCertificate(int id, string countryIssued)
		{
			Arm currentArm = GlobalContextService.GetCurrentArm();
			if (currentArm == null) {
				throw new AppException("error_current_armundefined");
			}
			UserProfile currentUser = GlobalContextService.GetCurrentUser();
			if (currentUser == null) {
				throw new AppException("error_current_userundefined");
			}
			ICertificateManager certificateManager = (ICertificateManager)this.getModelManager();
			// Only the arm, the reference number and the blank number are replaced; all other
			// fields keep the values the manager's duplicate supplied.
			Certificate newModel = certificateManager.GetDuplicateCertificate(id);
			newModel.Arm = currentArm;
			newModel.ReferenceNo = certificateManager.GenerateReferenceNr(currentArm, countryIssued, currentArm.ArmSettings.GetInt("ReferenceNrStart"), currentArm.ArmSettings.GetInt("ReferenceNrEnd"));
			newModel.BlankNo = currentArm.ArmSettings.GetBool("ReferBlankNr") ? certificateManager.GenerateBlankNr(currentArm) : 0;
			return newModel;
		}

		public Certificate ImportCertificateFromExcel(String filePath, Certificate certificate) 
		{
			// The reader is chosen by AbstractReader.Create from the file.
			AbstractReader excelReader = AbstractReader.Create(new FileInfo(filePath));
			ExcelProjectParser projectParser = new ExcelProjectParser(excelReader);
			// The parse result is stored on the given certificate, and that same instance is
			// returned.
			certificate.ExcelImportResult = projectParser.PreformParse(certificate);
			return certificate;
		}

		public IList<Certificate> GetListForExcel()
		{
			// Uses the current filter and sort state but not the scroller.
			return CertificateManager.Instance.GetListForExcel(expressions, sortFields);
		}

		public IDictionary<string, Expression> GetExpressions() {
			// Returns the live dictionary, so callers' changes affect later list queries.
			return expressions;
		}
	
	}
}
