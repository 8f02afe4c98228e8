/*
 * The method slots of ID3D11Device's function table in their COM order, IUnknown's three first.
 * FunctionCount is the number of slots.
 */
namespace ObriVia.Injected.SFV.Enums;

/// <summary>
/// Each value is an index into the device's function table; with 8-byte pointers, a method's entry
/// sits at its index times 8 bytes from the table's start.
/// </summary>
public enum D3D11DeviceVTbl
{
	// IUnknown
	QueryInterface = 0,
	AddRef = 1,
	Release = 2,

	// ID3D11Device
	CreateBuffer = 3,
	CreateTexture1D = 4,
	CreateTexture2D = 5,
	CreateTexture3D = 6,
	CreateShaderResourceView = 7,
	CreateUnorderedAccessView = 8,
	CreateRenderTargetView = 9,
	CreateDepthStencilView = 10,
	CreateInputLayout = 11,
	CreateVertexShader = 12,
	CreateGeometryShader = 13,
	CreateGeometryShaderWithStreamOutput = 14,
	CreatePixelShader = 15,
	CreateHullShader = 16,
	CreateDomainShader = 17,
	CreateComputeShader = 18,
	CreateClassLinkage = 19,
	CreateBlendState = 20,
	CreateDepthStencilState = 21,
	CreateRasterizerState = 22,
	CreateSamplerState = 23,
	CreateQuery = 24,
	CreatePredicate = 25,
	CreateCounter = 26,
	CreateDeferredContext = 27,
	OpenSharedResource = 28,
	CheckFormatSupport = 29,
	CheckMultisampleQualityLevels = 30,
	CheckCounterInfo = 31,
	CheckCounter = 32,
	CheckFeatureSupport = 33,
	GetPrivateData = 34,
	SetPrivateData = 35,
	SetPrivateDataInterface = 36,
	GetFeatureLevel = 37,
	GetCreationFlags = 38,
	GetDeviceRemovedReason = 39,
	/// <summary>
	/// GetImmediateContext, at index 40, therefore lies 40 * 8 = 320 bytes into the table.
	/// </summary>
	GetImmediateContext = 40,
	SetExceptionMode = 41,
	GetExceptionMode = 42,

	/// <summary>
	/// Not a method slot itself: it is one past GetExceptionMode, so reading 43 pointers from the
	/// table's start covers every entry listed here.
	/// </summary>
	FunctionCount = 43
}
