/*
 * Holds one record's name, nature and six boolean flags. Every setter writes its field and calls
 * NotificarModificacao with that field's own Constantes.CamposAuditoria.Cfop key, but only when
 * the new value differs, so assigning the current value reports nothing.
 */
using Constantes;

namespace Domain.ContabilidadeGerencial
{
    public class CfopBO : BasicBO
    {
        #region Propriedades

        private string nome;
        /// <summary>
        /// String != compares contents, so assigning equal text is silent, while changing null to
        /// an empty string still notifies.
        /// </summary>
        public string Nome { get => nome; set { if (nome != value) { nome = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.Nome); } } }
        private bool foraDoEstado;
        /// <summary>
        /// The flags start false, so setting false on a new object raises no notification, but
        /// setting true does.
        /// </summary>
        public bool ForaDoEstado { get => foraDoEstado; set { if (foraDoEstado != value) { foraDoEstado = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.ForaDoEstado); } } }
        private bool utilizavelEmNFSe;
        public bool UtilizavelEmNFSe { get => utilizavelEmNFSe; set { if (utilizavelEmNFSe != value) { utilizavelEmNFSe = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.UtilizavelEmNFSe); } } }
        private bool utilizavelEmCTe;
        public bool UtilizavelEmCTe { get => utilizavelEmCTe; set { if (utilizavelEmCTe != value) { utilizavelEmCTe = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.UtilizavelEmCTe); } } }
        private bool creditoIcms;
        public bool CreditoIcms { get => creditoIcms; set { if (creditoIcms != value) { creditoIcms = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.CreditoIcms); } } }
        private bool creditoIcmsST;
        public bool CreditoIcmsST { get => creditoIcmsST; set { if (creditoIcmsST != value) { creditoIcmsST = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.CreditoIcmsST); } } }
        private bool creditoIpi;
        public bool CreditoIpi { get => creditoIpi; set { if (creditoIpi != value) { creditoIpi = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.CreditoIpi); } } }
        private string natureza;
        /// <summary>
        /// Uses the same content comparison as Nome, keyed by its own Natureza constant.
        /// </summary>
        public string Natureza { get => natureza; set { if (natureza != value) { natureza = value; NotificarModificacao(Constantes.CamposAuditoria.Cfop.Natureza); } } }

        #endregion
    }
}
