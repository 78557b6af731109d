namespace Nokia.SpamFilter.UI.Resources
{
        /// <summary>
        /// Provides access to string resources.
        /// </summary>
        public class LocalizedStrings
        {
            /// <summary>
            /// One shared instance serves every LocalizedStrings, so all bindings read the same
            /// resources.
            /// </summary>
            private static Resources localizedResources = new Resources();
            
            public Resources LocalizedResources { get { return localizedResources; } }
        }
}
