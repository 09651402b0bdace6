/*
 * Shared constants: Portuguese status messages for process outcomes and reader disconnection, a
 * maximum wait, a default description, the default reader port, administrator defaults,
 * configuration variable names and the maintenance task enum.
 */
namespace DriverFaceService.Provedor
{
    public class Constantes
    {

        public const string MSG_SUCESSO = "Processo finalizado com sucesso!";
        public const string MSG_PROCESSO_SEM_FACES = "Processo finalizado sem execução, pois não foram encontradas faces selecionadas";
        /// <summary>
        /// Ends with a colon and a space so error text can be appended to it.
        /// </summary>
        public const string MSG_ERRO = "Erro na execução do processo: ";
        public const string MSG_CANCELADO = "Processo foi cancelado";
        public const string MSG_TEMPO_EXCEDIDO = "Processo finalizado por tempo excedido!";
        public const string MSG_EQUIPAMENTO_DESCONECTADO = "Não foi possível comunicar com o leitor selecionado. Verifique a rede e se, no leitor, o ícone da nuvem está aparecendo.";
        public const string MSG_DESCRICAO_ZERA_STATUS = "Status atualizado na inicialização por estar travado como Processando";
        public const string MSG_ZERA_PROCESSOS_OFFLINE = "Status do processo atualizado por motivo de oscilação na comunicação com o equipamento";

        /// <summary>
        /// The value is 60; the constant's name gives the unit as seconds.
        /// </summary>
        public const int SEGUNDOS_MAXIMO_ESPERA = 60;

        public const string DESCRICAO_PADRAO = "Cadastro por Facial";

        public const int NUMERO_MAXIMO_WIEGAND = 65535;
        /// <summary>
        /// Default port number for facial reader connections.
        /// </summary>
        public const int PORTA_PADRAO_LEITOR_FACIAL = 7792;

        /// <summary>
        /// Values 1 to 7 match Enumeradores.ProcessoLeitor in both name and number; 8 and 9 exist
        /// only here, so casts between the two enums hold only up to 7.
        /// </summary>
        public enum TipoManutencao
        {
            EnviarFaces = 1,
            ExcluirFaces = 2,
            ListarFaces = 3,
            ListarFacesBase = 4,
            ReceberFaces = 5,
            ListarFacesBaseSemFacial = 6,
            ListarFacesBaseVisitantes = 7,
            excluirTodos = 8,
            UsuarioSemFoto = 9,
        }

        public const string VARIAVEL_SYNC = "Sync";
        public const string VARIAVEL_SYNC_ADMIN = "SyncAdmin";
        public const string VARIAVEL_EXCLUI_ADMIN = "ExcluiAdmin";

        /// <summary>
        /// Display name, card id and default password used for the administrator entry.
        /// </summary>
        public const string NOME_EXIBICAO_ADMIN = "Admin";
        public const long ID_CARTAO_ADMIN = 999;
        public const string SENHA_ADMIN_PADRAO = "123456";

    }
}
