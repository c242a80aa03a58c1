/*
 * Top-level panel catalog that pairs the App and Boot repos. A primary constructor seeds both
 * settable properties.
 */
namespace SelriTec.Core;

public class SelriTecStore(SelriTecAppRepo selriTecAppRepo, SelriTecBootRepo selriTecBootRepo) {
    public SelriTecAppRepo SelriTecAppRepo { get; set; } = selriTecAppRepo;
    public SelriTecBootRepo SelriTecBootRepo { get; set; } = selriTecBootRepo;
}
