#!/usr/bin/env python3
"""Stand-in for SystmOne's local integration socket (127.0.0.1:40700).

Reads one ClientIntegrationRequest a connection and answers a ClientIntegrationResponse by its
Function, over the practice data file (--practice, JSON: deviceId, sites, users, slotTypes,
patients, diary). GetFunctions gives the DeviceID; GetOrganisationMetaData the practice; GetDiary
the appointments between MinDateTime and MaxDateTime; GetPatientRecord the patient with that NHS or
pseudo number; UpdatePatientRecord arrives the named appointment (saved back to the file) and records
demographics and clinical codes. Every request is one line in --log and the console.
"""
import argparse, json, socketserver, threading, uuid
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

lock = threading.Lock()


def element(name, value):
    return f"<{name}>{escape(str(value))}</{name}>" if value not in (None, "") else ""


def address(data):
    data = data or {}
    return "<Address>" + "".join(element(k, data.get(k)) for k in ("HouseNumber", "Road", "Town", "County", "Postcode", "Fax")) + "</Address>"


def identity(patient):
    return "<Identity>" + element("NHSNumber", patient.get("nhsNumber")) + element("PseudoNumber", patient.get("pseudoNumber")) + "</Identity>"


def find_patient(practice, request):
    nhs, pseudo = request.findtext(".//Identity/NhsNumber"), request.findtext(".//Identity/PseudoNumber")
    for patient in practice["patients"]:
        if (nhs and patient.get("nhsNumber") == nhs) or (not nhs and pseudo and patient.get("pseudoNumber") == pseudo):
            return patient
    return None


def organisation(practice, request):
    sites = "".join("<Site>" + element("Name", s["name"]) + element("ID", s.get("id")) + element("Telephone", s.get("telephone"))
                    + element("Email", s.get("email")) + address(s.get("address")) + "</Site>" for s in practice["sites"])
    users = "".join("<User>" + element("Title", u.get("title")) + element("FirstName", u.get("firstName")) + element("Surname", u.get("surname"))
                    + element("UserName", u.get("userName")) + element("NationalID", u.get("nationalId"))
                    + "<AccessRights>" + "".join(element("Access", a) for a in u.get("access", [])) + "</AccessRights></User>" for u in practice["users"])
    return sites + users + "".join(element("SlotType", t) for t in practice["slotTypes"])


def diary(practice, request):
    low, high = request.findtext(".//MinDateTime"), request.findtext(".//MaxDateTime")
    results = []
    for patient in practice["patients"]:
        key = patient.get("nhsNumber") or patient.get("pseudoNumber")
        booked = [a for a in practice["diary"] if a["patient"] == key and low <= a["start"][:10] <= high]
        if booked:
            results.append("<Result>" + identity(patient) + "<Demographics>" + element("FirstName", patient.get("firstName"))
                           + element("Surname", patient.get("surname")) + "</Demographics>" + "".join(
                "<Appointment>" + element("AppointmentUID", a["appointmentUid"]) + element("Status", a["status"]) + element("Flag", a.get("flag"))
                + "<Clinic>" + element("UserName", a["userName"]) + element("SiteName", a["siteName"])
                + "<Slot>" + element("SlotType", a.get("slotType")) + element("DateTimeStart", a["start"]) + element("Duration", a["duration"])
                + "</Slot></Clinic></Appointment>" for a in booked) + "</Result>")
    return "".join(results)


def patient_record(practice, request):
    patient = find_patient(practice, request)
    if patient is None:
        return element("ErrorMessage", "Patient not found")
    fields = "".join(element(k[0].upper() + k[1:], patient.get(k)) for k in
                     ("title", "firstName", "surname", "dateOfBirth", "sex", "homeTelephone", "workTelephone", "mobileTelephone", "emailAddress"))
    return identity(patient) + "<Demographics>" + fields + f'<Ethnicity Term="{escape(patient.get("ethnicity", ""))}" />' + address(patient.get("address")) + "</Demographics>"


def update_record(practice, request):
    patient = find_patient(practice, request)
    if patient is None:
        return element("ErrorMessage", "Patient not found")
    key = patient.get("nhsNumber") or patient.get("pseudoNumber")
    uid = request.findtext(".//NonClinical/Appointment/AppointmentUID")
    if uid is not None:
        appointment = next((a for a in practice["diary"] if a["appointmentUid"] == uid and a["patient"] == key), None)
        if appointment is None:
            return element("ErrorMessage", f"Appointment {uid} not found for this patient")
        appointment["status"] = request.findtext(".//NonClinical/Appointment/Status") or "Arrived"
        with open(args.practice, "w") as data:
            json.dump(practice, data, indent=2)
    return identity(patient) + element("RecordState", "Updated") + element("AppointmentUID", uid)


ANSWERS = {"GetOrganisationMetaData": organisation, "GetDiary": diary, "GetPatientRecord": patient_record, "UpdatePatientRecord": update_record}


class SystmOne(socketserver.StreamRequestHandler):
    def handle(self):
        text = b""
        while b"</ClientIntegrationRequest>" not in text:
            chunk = self.request.recv(65536)
            if not chunk:
                return
            text += chunk
        request = ET.fromstring(text.decode())
        function = request.findtext("Function")
        print(text.decode(), flush=True)
        with lock:
            with open(args.log, "a") as log:
                log.write(" ".join(text.decode().split()) + "\n")
            with open(args.practice) as data:
                practice = json.load(data)
            body = "" if function == "GetFunctions" else "<Response>" + ANSWERS.get(function, lambda *_: element("ErrorMessage", "Unknown function"))(practice, request) + "</Response>"
        reply = ('<?xml version="1.0" encoding="UTF-8"?><ClientIntegrationResponse>' + element("DeviceID", practice["deviceId"])
                 + element("RequestUID", request.findtext("RequestUID")) + element("Function", function) + element("FunctionVersion", "1.0")
                 + element("ResponseUID", uuid.uuid4()) + body + "</ClientIntegrationResponse>")
        self.wfile.write(reply.encode())


if __name__ == "__main__":
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--practice", default="stubs/data/systmone/practice.json")
    parser.add_argument("--log", default="systmone.log")
    parser.add_argument("--port", type=int, default=40700)
    args = parser.parse_args()
    print(f"SystmOne stand-in on 127.0.0.1:{args.port}, practice {args.practice}", flush=True)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer(("127.0.0.1", args.port), SystmOne).serve_forever()
