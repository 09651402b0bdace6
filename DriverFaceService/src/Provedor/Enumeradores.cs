/*
 * Enums for reader process kinds, the process status lifecycle, backupnum data codes and
 * communication steps.
 */
namespace DriverFaceService.Provedor
{
    public class Enumeradores
    {
        public enum ProcessoLeitor
        {
            EnviarFaces = 1,
            ExcluirFaces = 2,
            ListarFaces = 3,
            ListarFacesBase = 4,
            ReceberFaces = 5,
            ListarFacesBaseSemFacial = 6,
            ListarFacesBaseVisitantes = 7
        }

        public enum StatusProcesso
        {
            criado = 0,
            processando = 1,
            finalizado = 2,
            erro = 3,
            cancelado = 4
        }

        /// <summary>
        /// Has the same names and values as Facial.Enums.BackupNum, which is the one ServiceComando
        /// routes on; a change to one is not carried into the other.
        /// </summary>
        public enum BackupNum
        {
            TodosDados = 0,
            Senha = 10,
            Cartao = 11,
            Foto = 50,
            Todos = 13
        }


        public enum ProcessoComunicacao
        {
            Nenhum = 0,
            BuscarListaUsuario = 1,
            BaixarFotos = 2,
            EnviarLista = 3,
            Sincronizar = 4,
            ExcluirUsuario = 5
        }
    }
}
