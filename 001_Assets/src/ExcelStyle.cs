public enum ExcelStyle : uint
{
	BlockN = 4,
	BlockS = 5,
	BlockE = 6,
	BlockW = 7,

	BlockNE = 8,
	BlockNW = 9,
	BlockSE = 10,
	BlockSW = 11,

	BlockCenter = 12,
	SubBlock = 13,
}
