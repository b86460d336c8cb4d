using System;
using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmDpfdnBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus", ConfigurationName = "ServiceReference.IKNmDpfdnWCF", SessionMode = SessionMode.Required)]
    public interface IKNmDpfdnWCF
    {
        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmDpfdnWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmDpfdnWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmDpfdnWCF/AS_DataRequestResponse")]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmDpfdnWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmDpfdnWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmDpfdnWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AS_Execute", ReplyAction = "http://kactus/IKNmDpfdnWCF/AS_ExecuteResponse")]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmDpfdnWCF/ProgramLoginResponse")]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/Generic", ReplyAction = "http://kactus/IKNmDpfdnWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmDpfdnWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmDpfdnWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmDpfdnWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [ServiceKnownType(typeof(object[]))]
        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmDpfdnWCF/GenerarRMTResponse")]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmDpfdnWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmDpfdnWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmDpfdnWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
