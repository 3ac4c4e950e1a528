namespace Publisher.Infrastructure.Security
{
    /// <summary>
    /// Classe com valores padrões restritos ao escopo do módulo de segurança.
    /// </summary>
    internal sealed class PublisherSecurityInternalDefaults
    {
        /// <summary>
        /// Código do tipo de aplicação.
        /// </summary>
        public const int ApplicationTypeId = 1;
        /// <summary>
        /// Identificador único do Userclient que suporta a autenticação do usuário Publisher contra a API de Autenticação.
        /// </summary>
        public const string PublisherUserClientId = "00000000-0000-0000-0000-000000000000";
    }
}
