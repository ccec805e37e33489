namespace PelsaVik.Core.Util.Configuration
{
    /// <summary>
    /// Configuration of the database contexts of a product.
    /// </summary>
    public class DatabaseContextConfig
    {
        /// <summary>
        /// The options that are saved beside the database contexts.
        /// </summary>
        public class ElementsConfig
        {
            /// <summary>Gets or sets the language (culture name) of the product.</summary>
            public string Language { get; set; }

            /// <summary>Gets or sets whether the users sign in with Active Directory.</summary>
            public bool ActiveDirectoryAuthentication { get; set; }

            /// <summary>Gets or sets whether the login page is bypassed.</summary>
            public bool BypassLogin { get; set; }

            /// <summary>Gets or sets whether the count of BOSS users is shown.</summary>
            public bool ShowUserCount { get; set; }

            /// <summary>Gets or sets whether the time track module is on.</summary>
            public bool TimeTrackModule { get; set; }
        }
    }
}
