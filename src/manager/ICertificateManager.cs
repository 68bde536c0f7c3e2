/*
 * Certificate operations built on the generic model manager. They cover reference and blank number
 * generation within an ARM's range, uniqueness checks on those numbers, status changes (issue,
 * cancel, corrupt, return) that take the expert and ARM, and deletion of an ARM's certificates up
 * to a date. They also cover archive creation by certificate type and lookups of related or
 * duplicate certificates.
 */
using System;
using System.Collections.Generic;
using JalvaTor.Framework.manager;
using JalvaTor.Framework.model;
using JalvaTor.ST1UZ.models;

namespace JalvaTor.ST1UZ.manager
{
    public interface ICertificateManager : IModelManager<Certificate>
    {
        int GenerateNextReferenceNr(Arm arm, int refNrStart, int refNrEnd);
        string GenerateReferenceNr(Arm arm, string countryIssued, int refNrStart, int refNrEnd);
        int GenerateBlankNr(Arm arm);
        bool CheckUniqueBlankNo(int blankNo, bool isNew);
        bool CheckUniqueReferenceNo(string referenceNo, string tppIdx, bool isNew);
        Certificate DoIssueOnline(Certificate certificate, string expert, Arm arm, CertificateStatus oldStatus);
        Certificate DoCancel(Certificate certificate, string expert, Arm arm);
        Certificate DoCorrupt(Certificate certificate, string expert, Arm arm);
        Certificate DoIssueReturnOnline(Certificate certificate, string expert, Arm arm, CertificateStatus oldStatus);
        void DeleteCertificates(Arm arm, DateTime cleanDate);
        void CreateArchive(Arm arm, string uploadPath, CertificateType type);
        IList<Certificate> GetRelatedCertificates(Certificate certificate);
        Certificate GetDuplicateCertificate(int id);
    }
}
