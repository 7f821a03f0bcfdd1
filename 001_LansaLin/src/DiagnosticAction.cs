using System.Security.Cryptography;

namespace LansaLin
{
    internal enum DiagnosticAction : int
    {
        ColorPickerOpened,  // Tool Setting 이 열림
        ColorChanged,       // 색상이 바뀜
        DrawingModeChanged, // 그리기 아이콘의 모양이 바뀜
        StrokeStarted,      // 그리기 도구가 시작됨, 적용되는 도구 모양이 바뀜
        StrokeEnded,        // 그리기 도구가 종료됨
        StrokeWidthChanged, // 그리기 도구의 굵기가 바뀜
    }
}
