/*
 * Pairs a source file path with the image path made from it, plus a shape number and kind;
 * ExcelImageExtractor fills only the two paths, leaving ShapeNr -1 and DocumentInlineShape.
 */
using System;
using System.Windows;

namespace ConvertExcelToVideo4dots
{
    public class FromToWordImage
    {
        public enum FromToWordImageTypeEnum
        {
            HeaderInlineShape = 0,
            FooterInlineShape = 1,
            DocumentInlineShape = 2,
            DocumentShape = 3
        }

        public FromToWordImage()
        {
        }
                
        public String WordFilepath = "";
        public String ImageFilepath = "";
        public int ShapeNr = -1;

        public FromToWordImageTypeEnum FromToWordImageType = FromToWordImageTypeEnum.DocumentInlineShape;

    }
}
