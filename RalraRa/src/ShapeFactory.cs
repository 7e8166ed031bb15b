using System;
using RalraRa.Shapes;
using WelnoVex.Models;
using Visio = Microsoft.Office.Interop.Visio;

namespace RalraRa
{
    /// <summary>
    /// Creates the add-in's shapes and tells which model and shape class a shape name stands for.
    /// </summary>
    public interface IShapeFactory
    {
        ZenmerexShape Create(Visio.Shape droppedShape);
        ZenmerexShape Create(Type modelType, double pinX, double pinY);
        ZenmerexShape Create(Type modelType, double pinX, double pinY, Visio.Shape stencilShape, string stencilName);
        Type GetModelType(string modelName);
        Type GetVascoShapeType(string modelName);
    }

    public class ShapeFactory : IShapeFactory
    {
        /// <summary>
        /// A master dropped by the user (named after the master, e.g. "Inventory") becomes the
        /// stencil of a new shape where it lies.
        /// </summary>
        public ZenmerexShape Create(Visio.Shape droppedShape)
        {
            Type modelType = GetModelType(droppedShape.Name + "Model");
            return ZenmerexShape.Create(modelType, GetVascoShapeType(modelType.Name), 1.0, 1, droppedShape);
        }

        public ZenmerexShape Create(Type modelType, double pinX, double pinY)
        {
            return ZenmerexShape.Create(modelType, GetVascoShapeType(modelType.Name), pinX, pinY);
        }

        public ZenmerexShape Create(Type modelType, double pinX, double pinY, Visio.Shape stencilShape, string stencilName)
        {
            return ZenmerexShape.Create(modelType, GetVascoShapeType(modelType.Name), pinX, pinY, stencilShape, stencilName);
        }

        /// <summary>
        /// Inventories and supermarkets are buffers drawn with another master.
        /// </summary>
        public Type GetModelType(string modelName)
        {
            if (modelName == "InventoryModel" || modelName == "SupermarketModel")
                return typeof(BufferModel);
            return typeof(ModelBase).Assembly.GetType(typeof(ModelBase).Namespace + "." + modelName, true);
        }

        public Type GetVascoShapeType(string modelName)
        {
            return typeof(ZenmerexShape);
        }
    }
}
