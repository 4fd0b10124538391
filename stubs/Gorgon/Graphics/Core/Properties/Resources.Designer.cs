// The graphics library's own string table for Gorgon.Graphics.Core, compiled into the stand-in; its .resx holds just the entries the stand-in reads.
namespace Gorgon.Graphics.Core.Properties {
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "16.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    internal partial class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal Resources() {
        }

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Gorgon.Graphics.Core.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }

        internal static string GORGFX_ERR_BACKBUFFER_USAGE_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BACKBUFFER_USAGE_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BINDING_TYPE_CANNOT_BE_USED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BINDING_TYPE_CANNOT_BE_USED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BLEND_SLOT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BLEND_SLOT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_CANT_UPDATE_IMMUTABLE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_CANT_UPDATE_IMMUTABLE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_CONSTANT_NO_SO {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_CONSTANT_NO_SO", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_IMMUTABLE_REQUIRES_DATA {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_IMMUTABLE_REQUIRES_DATA", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_INCORRECT_BINDING {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_INCORRECT_BINDING", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_IS_IMMUTABLE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_IS_IMMUTABLE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_NO_SO {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_NO_SO", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_NO_UAV {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_NO_UAV", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_NON_STAGING_NEEDS_BINDING {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_NON_STAGING_NEEDS_BINDING", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_NOT_INDIRECTARGS {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_NOT_INDIRECTARGS", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_SIZE_TOO_SMALL {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_SIZE_TOO_SMALL", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_STAGING_CANNOT_BE_BOUND_TO_GPU {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_STAGING_CANNOT_BE_BOUND_TO_GPU", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_STRUCTURE_SIZE_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_STRUCTURE_SIZE_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_BUFFER_TYPE_MISSING_SO {
            get {
                return ResourceManager.GetString("GORGFX_ERR_BUFFER_TYPE_MISSING_SO", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_CANNOT_COMPILE_SHADER {
            get {
                return ResourceManager.GetString("GORGFX_ERR_CANNOT_COMPILE_SHADER", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_CANNOT_CREATE_SHARED_RES {
            get {
                return ResourceManager.GetString("GORGFX_ERR_CANNOT_CREATE_SHARED_RES", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_CANNOT_MULTISAMPLE_CUBE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_CANNOT_MULTISAMPLE_CUBE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_CATASTROPHIC {
            get {
                return ResourceManager.GetString("GORGFX_ERR_CATASTROPHIC", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_CBUFFER_SLOT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_CBUFFER_SLOT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_COUNT_OUT_OF_RANGE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_COUNT_OUT_OF_RANGE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_D3D_RESOURCE_IS_NOT_2D_TEXTURE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_D3D_RESOURCE_IS_NOT_2D_TEXTURE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DEPTH_STENCIL_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DEPTH_STENCIL_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DEPTHSTENCIL_FORMAT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DEPTHSTENCIL_FORMAT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DEPTHSTENCIL_NOT_DEFAULT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DEPTHSTENCIL_NOT_DEFAULT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DEPTHSTENCIL_TYPED_SHADER_RESOURCE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DEPTHSTENCIL_TYPED_SHADER_RESOURCE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DEST_INDEX_AND_COUNT_TOO_LARGE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DEST_INDEX_AND_COUNT_TOO_LARGE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DXGI_RESOURCE_IS_NOT_D3D_RESOURCE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DXGI_RESOURCE_IS_NOT_D3D_RESOURCE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DYN_TEXTURE_MUST_HAVE_1_ARRAY {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DYN_TEXTURE_MUST_HAVE_1_ARRAY", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_DYN_TEXTURE_MUST_HAVE_1_MIP {
            get {
                return ResourceManager.GetString("GORGFX_ERR_DYN_TEXTURE_MUST_HAVE_1_MIP", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_FEATURE_LEVEL_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_FEATURE_LEVEL_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_FILE_NOT_FOUND {
            get {
                return ResourceManager.GetString("GORGFX_ERR_FILE_NOT_FOUND", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_FORMAT_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_FORMAT_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_FORMAT_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_FORMAT_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INDEX_COUNT_TOO_SMALL {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INDEX_COUNT_TOO_SMALL", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INDEX_TOO_SMALL {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INDEX_TOO_SMALL", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INPUT_BOUND_AS_DSV {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INPUT_BOUND_AS_DSV", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INPUT_BOUND_AS_RTV {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INPUT_BOUND_AS_RTV", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INSTANCE_COUNT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INSTANCE_COUNT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INSTANCE_START_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INSTANCE_START_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INVALID_OS {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INVALID_OS", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INVALID_SAMPLER_INDEX {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INVALID_SAMPLER_INDEX", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_INVALID_VERTEXBUFFER_SLOT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_INVALID_VERTEXBUFFER_SLOT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_LAYOUT_ELEMENT_IN_USE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_LAYOUT_ELEMENT_IN_USE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_LAYOUT_INVALID_ELEMENT_TYPE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_LAYOUT_INVALID_ELEMENT_TYPE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_LAYOUT_NOT_SEQUENTIAL_EXPLICIT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_LAYOUT_NOT_SEQUENTIAL_EXPLICIT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_MULTISAMPLE_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_MULTISAMPLE_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_MULTISAMPLE_INVALID_MIP {
            get {
                return ResourceManager.GetString("GORGFX_ERR_MULTISAMPLE_INVALID_MIP", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_NEED_FORM_FOR_FULLSCREEN {
            get {
                return ResourceManager.GetString("GORGFX_ERR_NEED_FORM_FOR_FULLSCREEN", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_NO_COMPUTE_SHADER {
            get {
                return ResourceManager.GetString("GORGFX_ERR_NO_COMPUTE_SHADER", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_NO_RENDER_TARGET {
            get {
                return ResourceManager.GetString("GORGFX_ERR_NO_RENDER_TARGET", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_NO_VERTEX_SHADER {
            get {
                return ResourceManager.GetString("GORGFX_ERR_NO_VERTEX_SHADER", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_NOT_GORGON_SHADER {
            get {
                return ResourceManager.GetString("GORGFX_ERR_NOT_GORGON_SHADER", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_OUTPUT_ADAPTER_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_OUTPUT_ADAPTER_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_PARAMETER_LESS_THAN_ZERO {
            get {
                return ResourceManager.GetString("GORGFX_ERR_PARAMETER_LESS_THAN_ZERO", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_POINTER_NOT_COM_OBJECT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_POINTER_NOT_COM_OBJECT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_POINTER_NOT_DXGI_RESOURCE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_POINTER_NOT_DXGI_RESOURCE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_QUERY_NOT_INITIALIZED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_QUERY_NOT_INITIALIZED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RENDER_TARGET_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RENDER_TARGET_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RENDERTARGET_FORMAT_NOT_VALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RENDERTARGET_FORMAT_NOT_VALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RENDERTARGET_NOT_DEFAULT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RENDERTARGET_NOT_DEFAULT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RENTED_TARGETS_IN_FLIGHT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RENTED_TARGETS_IN_FLIGHT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RESOURCE_IS_NOT_RENDERTARGET {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RESOURCE_IS_NOT_RENDERTARGET", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_ALREADY_BOUND {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_ALREADY_BOUND", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_DEPTHSTENCIL_ARRAYCOUNT_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_DEPTHSTENCIL_ARRAYCOUNT_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_DEPTHSTENCIL_MULTISAMPLE_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_DEPTHSTENCIL_MULTISAMPLE_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_DEPTHSTENCIL_RESOURCE_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_DEPTHSTENCIL_RESOURCE_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_DEPTHSTENCIL_TYPE_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_DEPTHSTENCIL_TYPE_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_MULTISAMPLE_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_MULTISAMPLE_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_NOT_SAME_TYPE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_NOT_SAME_TYPE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_RESOURCE_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_RESOURCE_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_RTV_UNSUPPORTED_RESOURCE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_RTV_UNSUPPORTED_RESOURCE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SHADER_INCLUDE_NOT_FOUND {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SHADER_INCLUDE_NOT_FOUND", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SHADER_INCLUDE_PATH_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SHADER_INCLUDE_PATH_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SHADER_TYPE_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SHADER_TYPE_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SHADER_UNKNOWN_TYPE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SHADER_UNKNOWN_TYPE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SHARED_RES_NOT_AVAILABLE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SHARED_RES_NOT_AVAILABLE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SO_SLOT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SO_SLOT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SOURCE_INDEX_AND_COUNT_TOO_LARGE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SOURCE_INDEX_AND_COUNT_TOO_LARGE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SRV_NOT_VALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SRV_NOT_VALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SRV_SLOT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SRV_SLOT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_STREAM_WRITE_ONLY {
            get {
                return ResourceManager.GetString("GORGFX_ERR_STREAM_WRITE_ONLY", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_SWAP_BACKBUFFER_TOO_SMALL {
            get {
                return ResourceManager.GetString("GORGFX_ERR_SWAP_BACKBUFFER_TOO_SMALL", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_ARRAYCOUNT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_ARRAYCOUNT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_BC_SIZE_NOT_MOD_4 {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_BC_SIZE_NOT_MOD_4", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_CANNOT_COPY_SAME_SUBRESOURCE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_CANNOT_COPY_SAME_SUBRESOURCE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_COPY_CANNOT_CONVERT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_COPY_CANNOT_CONVERT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_DEPTH_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_DEPTH_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_FORMAT_NOT_SUPPORTED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_FORMAT_NOT_SUPPORTED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_HEIGHT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_HEIGHT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_IMMUTABLE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_IMMUTABLE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_IMMUTABLE_REQUIRES_DATA {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_IMMUTABLE_REQUIRES_DATA", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_IS_DYNAMIC_OR_IMMUTABLE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_IS_DYNAMIC_OR_IMMUTABLE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_MULTISAMPLE_PARAMS_MISMATCH {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_MULTISAMPLE_PARAMS_MISMATCH", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_MULTISAMPLED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_MULTISAMPLED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_MUST_BE_SAME_SIZE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_MUST_BE_SAME_SIZE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_NO_MIP_SUPPORT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_NO_MIP_SUPPORT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_NOT_MULTISAMPLED {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_NOT_MULTISAMPLED", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_NOT_SAME_TYPE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_NOT_SAME_TYPE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_NOT_SHADER_RESOURCE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_NOT_SHADER_RESOURCE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_RESOLVE_DEST_NOT_DEFAULT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_RESOLVE_DEST_NOT_DEFAULT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_RESOLVE_FORMAT_CANNOT_BE_TYPELESS {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_RESOLVE_FORMAT_CANNOT_BE_TYPELESS", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_RESOLVE_FORMAT_NOT_SAME_GROUP {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_RESOLVE_FORMAT_NOT_SAME_GROUP", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_RESOLVE_FORMATS_NOT_SAME {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_RESOLVE_FORMATS_NOT_SAME", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_RESOLVE_SRC_DEST_NOT_SAME_GROUP {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_RESOLVE_SRC_DEST_NOT_SAME_GROUP", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_STAGING_NO_BINDINGS {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_STAGING_NO_BINDINGS", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_UNORDERED_NO_MULTISAMPLE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_UNORDERED_NO_MULTISAMPLE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TEXTURE_WIDTH_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TEXTURE_WIDTH_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TYPE_NO_FIELDS {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TYPE_NO_FIELDS", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_TYPE_NOT_VALID_FOR_NATIVE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_TYPE_NOT_VALID_FOR_NATIVE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_UAV_ALREADY_BOUND {
            get {
                return ResourceManager.GetString("GORGFX_ERR_UAV_ALREADY_BOUND", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_UAV_FORMAT_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_UAV_FORMAT_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_UAV_RESOURCE_NOT_VALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_UAV_RESOURCE_NOT_VALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_UNORDERED_RES_NOT_DEFAULT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_UNORDERED_RES_NOT_DEFAULT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VALUE_OUT_OF_RANGE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VALUE_OUT_OF_RANGE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VALUE_OUT_OF_RANGE_COUNT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VALUE_OUT_OF_RANGE_COUNT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VERTEX_COUNT_TOO_SMALL {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VERTEX_COUNT_TOO_SMALL", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VERTEX_INDEX_TOO_SMALL {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VERTEX_INDEX_TOO_SMALL", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VERTEX_NO_FIELDS {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VERTEX_NO_FIELDS", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VERTEX_TYPE_NOT_VALID_FOR_NATIVE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VERTEX_TYPE_NOT_VALID_FOR_NATIVE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_ALREADY_BOUND {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_ALREADY_BOUND", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_CANNOT_BIND_UNKNOWN_RESOURCE {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_CANNOT_BIND_UNKNOWN_RESOURCE", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_CANNOT_CAST_FORMAT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_CANNOT_CAST_FORMAT", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_CUBE_ARRAY_SIZE_INVALID {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_CUBE_ARRAY_SIZE_INVALID", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_NO_TYPELESS {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_NO_TYPELESS", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_RESOURCE_ALREADY_BOUND {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_RESOURCE_ALREADY_BOUND", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_RESOURCE_NOT_DEPTHSTENCIL {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_RESOURCE_NOT_DEPTHSTENCIL", resourceCulture);
            }
        }
        
        internal static string GORGFX_ERR_VIEW_UNKNOWN_FORMAT {
            get {
                return ResourceManager.GetString("GORGFX_ERR_VIEW_UNKNOWN_FORMAT", resourceCulture);
            }
        }
        
        internal static string GORGFX_TEXT_FEATURE_SET_112 {
            get {
                return ResourceManager.GetString("GORGFX_TEXT_FEATURE_SET_112", resourceCulture);
            }
        }
        
        internal static string GORGFX_TEXT_FEATURE_SET_120 {
            get {
                return ResourceManager.GetString("GORGFX_TEXT_FEATURE_SET_120", resourceCulture);
            }
        }
        
        internal static string GORGFX_TEXT_FEATURE_SET_121 {
            get {
                return ResourceManager.GetString("GORGFX_TEXT_FEATURE_SET_121", resourceCulture);
            }
        }
        
        internal static string GORGFX_TEXT_FEATURE_SET_UNKNOWN {
            get {
                return ResourceManager.GetString("GORGFX_TEXT_FEATURE_SET_UNKNOWN", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_MULTISAMPLEINFO {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_MULTISAMPLEINFO", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_SHADER_INCLUDE {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_SHADER_INCLUDE", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_SHADER_MACRO {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_SHADER_MACRO", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_SO_BINDING {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_SO_BINDING", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_TIMESTAMP_DISJOINT {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_TIMESTAMP_DISJOINT", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_UAV_BINDING {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_UAV_BINDING", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_VERTEXBUFFER_BINDING {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_VERTEXBUFFER_BINDING", resourceCulture);
            }
        }
        
        internal static string GORGFX_TOSTR_VIDEO_MODE {
            get {
                return ResourceManager.GetString("GORGFX_TOSTR_VIDEO_MODE", resourceCulture);
            }
        }
        
        internal static string GraphicsShaders {
            get {
                return ResourceManager.GetString("GraphicsShaders", resourceCulture);
            }
        }
        
        internal static System.Drawing.Bitmap White_2x2 {
            get {
                object obj = ResourceManager.GetObject("White_2x2", resourceCulture);
                return ((System.Drawing.Bitmap)(obj));
            }
        }
    }
}
